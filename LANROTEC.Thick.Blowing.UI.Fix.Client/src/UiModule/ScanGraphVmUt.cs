/*
 * Builds a sample scan-graph view model whose constructor generates 80 synthetic readings,
 * summarizes them and configures a LiveCharts column series in one pass. The readings go into a
 * chart collection behind a leading NaN. Their average becomes the target, which sets the one- and
 * two-tolerance bands and the Y range. A mapper colours each column by the band its value falls
 * in, reading those band properties when the chart evaluates it. All values are fixed in the
 * constructor, and no setter later recomputes or reports them.
 */
using LANROTEC.Thick.Blowing.UI.Fix.Client.Themes;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public class ScanGraphVmUt : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ScanGraphVmUt()
        {
            // The palette needs at least three brushes, because IsOutRange indexes 0, 1 and 2.
            AreaColors = Themes.Colors.AreaColors;
            YFormatter = value => value.ToString("F1");
            // Point index 0 maps to X=1, so the leading NaN sits at X=1 and the 80 readings at
            // X=2..81, matching XMax = num + 1.
            Mapper = Mappers.Xy<double>()
                .X((value, index) => index + 1)
                .Y(value => value)
                .Fill(value => IsOutRange(value));

            var target = 150.0;
            // With target 150 the tolerance is 3, so the bands below are ±3 and ±6 and the axis
            // spans ±9 around the target.
            var tolerance = target * 0.02;
            var sigma = 3;
            var num = 80; //数量
            var ar = new double[num];

            var rd = new Random();
            for (var i = 0; i < num; i++)
            {
                // A half-sine bump with amplitude sigma*tolerance (9), plus noise in ±0.5, shifted
                // down 6. For example, i=0 gives about 144 and i=40 gives about 153.
                ar[i] = (Math.Sin(i * Math.PI / num) * sigma * tolerance) + target + ((rd.NextDouble() - 0.5) * 1) - 6;
            }


            XMin = 0;
            XMax = num + 1;
            XStep = 5;
            Mix = 2;
            Time = DateTime.Now;
            Id = 312312;
            OrgBoltNo = 31;

            IsPercent = true;
            IsAutoTarget = true;

            Values.Clear();
            // The NaN placeholder shifts every reading one slot right, so the first real column
            // lands at X=2.
            Values.Add(double.NaN);
            Values.AddRange(ar);

            // The average is taken over ar only, so the leading NaN does not enter it.
            Average = ar.AverageNoNull();

            IsBackw = false;
            RPeriod = TimeSpan.FromSeconds(390);

            var max = ar.Max();
            var min = ar.Min();
            var sigma2 = ar.Sigma() * 2;
            if (IsPercent)
            {
                // In percent mode spreads are relative to the average. For example, max 153.4 with
                // average 150 gives (3.4/150)*100 = "+2.3%".
                MaxText = string.Format("+{0:F1}%", (max - Average) / Average * 100);
                MinText =  string.Format("-{0:F1}%", (Average - min) / Average * 100);
                Sigma2Text = string.Format("{0:F1}%", (sigma2) / Average * 100);
            }
            else
            {
                MaxText = string.Format("{0:F1}", max);
                MinText = string.Format("{0:F1}", min);
                Sigma2Text = string.Format("{0:F1}",  sigma2);
            }

            // Both flags are set true above, so this path always uses Average as the target and
            // the literal 150 is never chosen.
            if (IsPercent || IsAutoTarget)
            {
                Target = Average;
            }
            else
            {
                Target = target;
            }

            ToleranceYMax = Target + tolerance;
            ToleranceYMin = Target - tolerance;

            Tolerance2YMax = Target + (tolerance * 2);
            Tolerance2YMin = Target - (tolerance * 2);

            YMax = Target + (tolerance * sigma);
            YMin = Target - (tolerance * sigma);

            Series = new SeriesCollection
            {
                new Column2Series
                {
                    Title = "扫描图",
                    Values = Values,
                    StrokeThickness =1.0,
                    Stroke = new SolidColorBrush(System.Windows.Media.Colors.Black),
                    PointGeometry = null,
                    Configuration = Mapper
                }
            };
            ((Column2Series)Series[0]).SetBinding(Column2Series.YAxisCrossingProperty, new System.Windows.Data.Binding("Target") { Source = this });
        }
        private List<Brush> AreaColors;
        /// <summary>
        /// Checks the outer (two-tolerance) band first so that values beyond it get brush 2 and not
        /// brush 1. A NaN fails every comparison and falls through to brush 0.
        /// </summary>
        private object IsOutRange(double value)
        {
            if (value > Tolerance2YMax || value < Tolerance2YMin)
            {
                return AreaColors[2];
            }
            if (value > ToleranceYMax || value < ToleranceYMin)
            {
                return AreaColors[1];
            }
            return AreaColors[0];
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
        private ChartValues<double> Values { get; } = new ChartValues<double>();

        public double Average { get; set; }
        public string Sigma2Text { get; set; }
        public string MaxText { get; set; }
        public string MinText { get; set; }
        public int Mix { get; set; }
        public bool IsBackw { get; set; }
        public TimeSpan RPeriod { get; set; }
        public DateTime Time { get; set; }
        public int Id { get; set; }
        public int OrgBoltNo { get; set; }
        public bool IsPercent { get; set; }
        public bool IsAutoTarget { get; set; }
        private object Mapper { get; set; }
    }
}
