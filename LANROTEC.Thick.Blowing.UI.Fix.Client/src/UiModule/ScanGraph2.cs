/*
 * Builds a two-series scan chart and wraps it as a pluggable UI module. The view-model fills two
 * value lists with a sine arc plus random noise, derives average, max, min and two-sigma texts,
 * sets a target, and places inner and outer tolerance bands and Y-axis limits around that target.
 * Its column series colours each bar by calling GetColor, so the tolerance properties decide the
 * colours. The module class resolves the ScanGraph2 view from a Unity container for a given id and
 * passes parameter matching to ScanGraphParams.Current under the key "scangraph2".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Unity;
using Unity.Resolution;
using LANROTEC.Thick.Base;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Helpers;
using LiveCharts.Wpf;
using MultiLayout.UiModule;
using PropertyChanged;
using LANROTEC.ControlLibrary.Themes;
using Misc;
using Color = System.Windows.Media.Color;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    /// <summary>
    /// The PropertyChanged weaver attribute makes every public property raise change notifications,
    /// so bindings to Target and the bands follow later assignments.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ScanGraph2VmUt
    {
        public ScanGraph2VmUt()
        {
            // Styles.AreaColors must hold at least five entries that can be cast to Brush, or this
            // loop throws.
            AreaColors = new List<Brush>();
            for (var i = 0; i < 5; i++)
                AreaColors.Add((Brush)Styles.AreaColors[i]);

            YFormatter = value => value.ToString("F1");

            // X is the 1-based point index, so 80 values span X 1 to 80, which fits XMin 0 and
            // XMax 81. Fill sends each value through GetColor when the chart maps the point.
            Mapper = Mappers.Xy<double>()
                .X((value, index) => index + 1) //use the index as X value
                .Y((value, index) => value) //use the value property as Y
                .Fill(value => GetColor(value));

            Mapper2 = Mappers.Xy<double>()
                .X((value, index) => index + 1) //use the index as X value
                .Y((value, index) => value) ;

            var t = 150.0;
            var t1 = t * 0.02;
            var t2 = 3.0;
            var count = 80;
            var testArr = new double[count];
            var r = new Random();
            for (var i = 0; i < count; i++)
            {
                // With t=150, t1=3 the arc adds 9·sin(iπ/80), giving about 144 at i=0 and about
                // 153 at i=40, each with ±0.5 noise.
                testArr[i] = Math.Sin((double) i * Math.PI/count) * 3 * t1 + t + (r.NextDouble() - 0.5) * 1 - 6;
            }

            var testArr2 = new double[count];
            for (var i = 0; i < count; i++)
            {
                testArr2[i] = Math.Sin((double) i * Math.PI/count) * 3 * t1 + t + (r.NextDouble() - 0.5) * 1 - 6;
            }

            XMin = 0;
            XMax = count+1;
            XStep = 5;
            Mix = 2;
            Time = DateTime.Now;
            Time2 = DateTime.Now - TimeSpan.FromMinutes(10);
            IsBackw = true;
            RPeriod = TimeSpan.FromMinutes(10.1);
            Id = 312312;
            OrgBoltNo = 31;
            IsPercent = true;
            IsAutoTarget = true;

            Values.AddRange(testArr);
            Values2.AddRange(testArr2);

            Average = testArr.AverageNoNull();
            var max = testArr.Max();
            var min = testArr.Min();
            var two = testArr.Sigma() * 2;

            // As percentages of the average, Average 150 and max 153 yield MaxText "+2.0%".
            if (IsPercent)
            {
                MaxText = $"+{(max - Average)/Average*100:F1}%";
                MinText = $"-{(Average - min)/Average*100:F1}%";
                Sigma2Text = $"{two/Average * 100:F1}%";
            }
            else
            {
                MaxText = $"{max:F1}";
                MinText = $"{min:F1}";
                Sigma2Text = $"{two:F1}";
            }

            // Both flags are set true above, so Target becomes Average here, not t.
            if (IsPercent || IsAutoTarget)
            {
                Target = Average;
            }
            else
            {
                Target = t;
            }

            // With Target 150 and t1 3, the inner band is 147–153, the outer band 144–156 and the
            // Y axis 141–159, since t2 is 3.
            ToleranceYMax = Target + t1;
            ToleranceYMin = Target - t1;
            Tolerance2YMax = Target + t1*2;
            Tolerance2YMin = Target - t1*2;
            YMax = Target + t1*t2;
            YMin = Target - t1*t2;

            // The column series' Y-axis crossing is then bound to Target on this object, so the
            // bars grow up or down from the target line.
            Series = new SeriesCollection
            {
                new Column2Series
                {
                    Title = "扫描图",
                    Values = Values,
                    StrokeThickness = 1,
                    Stroke = new SolidColorBrush(Colors.Black),
                    PointGeometry = null,
                    Configuration = Mapper
                },
                new LineSeries
                {
                    Title = "曲线图",
                    Values = Values2,
                    StrokeThickness = 3,
                    Stroke = new SolidColorBrush(Colors.DarkBlue),
                    Fill = new SolidColorBrush(Colors.Transparent),
                    PointGeometry = null,
                    Configuration = Mapper2
                }
            };

            ((Column2Series)Series[0]).SetBinding(Column2Series.YAxisCrossingProperty, new Binding { Path = new PropertyPath("Target"), Source = this });
        }

        public double YMax { get; set; }

        public double YMin { get; set; }

        public double Target { get; set; }

        public double Tolerance2YMax { get; set; }

        public double Tolerance2YMin { get; set; }

        public double ToleranceYMax { get; set; }

        public double ToleranceYMin { get; set; }

        public double XMax { get; set; }

        public double XMin { get; set; }

        public int XStep { get; set; } = 5;

        public Func<double, string> YFormatter { get; set; }

        public SeriesCollection Series { get; set; }

        public double Average { get; set; }

        public string Sigma2Text { get; set; }

        public string MaxText { get; set; }

        public string MinText { get; set; }

        public int Mix { get; set; }

        public DateTime Time { get; set; }

        public bool IsBackw { get; private set; }

        public TimeSpan RPeriod { get; private set; }

        public DateTime Time2 { get; set; }

        public int Id { get; set; }

        public int OrgBoltNo { get; set; }

        public bool IsPercent { get; set; }

        public bool IsAutoTarget { get; set; }

        /// <summary>
        /// Values feeds the column series and Values2 the line series. Both are filled once in the
        /// constructor.
        /// </summary>
        private ChartValues<double> Values { get; } = new ChartValues<double>();

        private ChartValues<double> Values2 { get; } = new ChartValues<double>(); 

        private List<Brush> AreaColors;

        private object Mapper { get; set; }

        private object Mapper2 { get; set; }

        /// <summary>
        /// Checks run from highest to lowest, so each value falls into the first band it passes.
        /// Above the outer max or below the outer min it gets colour 0, between the bands colour 1,
        /// and inside the inner band colour 2. Boundaries differ by side: 153 exactly is inner on
        /// top, and 147 exactly is inner below.
        /// </summary>
        object GetColor(double value)
        {
            if (value > Tolerance2YMax)
            {
                return AreaColors[0];
            }
            else if (value > ToleranceYMax)
            {
                return AreaColors[1];
            }
            else if (value >= ToleranceYMin)
            {
                return AreaColors[2];
            }
            else if (value >= Tolerance2YMin)
            {
                return AreaColors[1];
            }
            else
            {
                return AreaColors[0];
            }
        }
    }

    public class UiModule2_ScanGraph2 : IUiModule2
    {
        public string Title => "测厚.对比图";
        public ComponentType Type => ComponentType.UiAuxiliary;
        public bool IsUnique => false;
        /// <summary>
        /// Resolves a new ScanGraph2 and overrides its constructor parameter named "id" with the
        /// given id.
        /// </summary>
        public FrameworkElement GetComponent(int id, IUnityContainer container)
        {
            return container.Resolve<ScanGraph2>(new ParameterOverride("id", id));
        }

        public FrameworkElement GetThumbnail()
        {
            // The thumbnail is an empty Grid.
            return new Grid();
        }

        public void MatchParam(int[] IDs)
        {
            ScanGraphParams.Current.MatchParam("scangraph2", IDs);
        }
    }
}
