/*
 * View models for the scan bar chart and its comparison variant. Init wires three triggers to
 * Update: a new LastScanDataId, a reconnection of the bulk database client and any change in the
 * graph parameters. Update asks the bulk database for a frame and passes the reply to Show. Show
 * copies the frame's data, computes mean, extremes and 2σ, derives the target, tolerance bands and
 * Y range, and rebuilds Series, while IsOutRange picks each bar's color from those bands.
 * ScanGraph2Vm also fetches the frame before the shown one and draws it as a line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using FObjBase;
using LANROTEC.Thick.Blowing.Common;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.Server.Model;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using Misc;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    /// <summary>
    /// 扫描图: 显示 graphparam.Number 的一幅 (0 为最新), Mix 幅平均; 新数据, 重新连接, 参数改变时更新
    /// </summary>
    public class ScanGraphVm : INotifyPropertyChanged
    {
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
        public Func<double, string> YFormatter { get; set; } = value => value.ToString("F1");
        public SeriesCollection Series { get; set; }
        public double Average { get; set; }
        public string Sigma2Text { get; set; }
        public string MaxText { get; set; }
        public string MinText { get; set; }
        public int Mix { get; set; }
        public bool IsBackw { get; set; }
        public TimeSpan RPeriod { get; set; }
        public DateTime Time { get; set; }
        public long Id { get; set; }
        public int OrgBoltNo { get; set; }
        public bool IsPercent { get; set; }
        public bool IsAutoTarget { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected ChartValues<double> Values { get; } = new ChartValues<double>();
        protected object Mapper { get; set; }
        protected ScanGraphItemParam graphparam;
        protected IBulkDbService bulkDb;
        IBlowingService blowingService;
        BlowingFixProfileParam profileParam;
        List<Brush> AreaColors = Themes.Colors.AreaColors;

        public void Init(ScanGraphItemParam graphparam, IBulkDbService bulkDb, IBlowingService blowingService, ParamDictionary paramDictionary, BlowingFixProfileParam profileParam)
        {
            this.graphparam = graphparam;
            this.bulkDb = bulkDb;
            this.blowingService = blowingService;
            this.profileParam = profileParam;
            // X is the index plus 1, so the first value sits at 1 and NBolts values end at NBolts,
            // with XMax one beyond.
            Mapper = Mappers.Xy<double>()
                .X((value, index) => index + 1)
                .Y(value => value)
                .Fill(value => IsOutRange(value));
            Misc.BindingOperations.SetBinding(blowingService, nameof(blowingService.NBolts), () => XMax = blowingService.NBolts + 1);
            bulkDb.PropertyChanged += (s, e) =>
            {
                // The cast is reached only for IsConnected changes, so bulkDb must be an
                // FObjServiceClient there; a disconnect does not trigger a refresh.
                if (e.PropertyName == nameof(bulkDb.LastScanDataId) || (e.PropertyName == nameof(FObjServiceClient.IsConnected) && ((FObjServiceClient)bulkDb).IsConnected))
                    Update();
            };
            graphparam.PropertyChanged += (s, e) => Update();
            Update();
        }

        object IsOutRange(double value)
        {
            // Uses the bands from Show: with Target 100 and 5% tolerance, 107 gets AreaColors[1]
            // and 111 gets AreaColors[2].
            if (value > Tolerance2YMax || value < Tolerance2YMin)
                return AreaColors[2];
            if (value > ToleranceYMax || value < ToleranceYMin)
                return AreaColors[1];
            return AreaColors[0];
        }

        protected void GetFrame(long id, Action<Lc_ScanData> show)
        {
            bulkDb.GetFrame(new Pack_GetFrameRequest() { Id = id, Mix = graphparam.Mix }, (asyncContext, retData) =>
            {
                var reponse = retData as Pack_GetFrameReponse;
                // Replies without scanData are ignored, so the chart keeps its previous frame.
                if (reponse.scanData != null)
                    show(reponse.scanData);
            }, this);
        }

        protected virtual void Update()
        {
            GetFrame(graphparam.Number, Show);
        }

        protected void Show(Lc_ScanData scanData)
        {
            Time = scanData.Time;
            Id = scanData.ID;
            OrgBoltNo = scanData.OrgBoltNo;
            IsBackw = scanData.IsBackw;
            RPeriod = scanData.RPeriod;
            Mix = graphparam.Mix;
            IsPercent = graphparam.IsPercent;
            IsAutoTarget = graphparam.IsAutoTarget;
            // Values is the collection the series is bound to, so it is refilled rather than
            // replaced.
            Values.Clear();
            Values.AddRange(scanData.Thicks);

            Average = scanData.Thicks.AverageNoNull();
            var valid = scanData.Thicks.Where(v => !double.IsNaN(v));
            // DefaultIfEmpty keeps Max and Min from throwing when every value is NaN; in that case
            // both become NaN.
            double max = valid.DefaultIfEmpty(double.NaN).Max();
            double min = valid.DefaultIfEmpty(double.NaN).Min();
            double sigma2 = scanData.Thicks.Sigma() * 2;
            if (IsPercent)
            {
                // Percent texts are relative to the mean: mean 100, max 104 and min 97 give +4.0%
                // and -3.0%.
                MaxText = $"+{(max - Average) / Average * 100:F1}%";
                MinText = $"-{(Average - min) / Average * 100:F1}%";
                Sigma2Text = $"{sigma2 / Average * 100:F1}%";
            }
            else
            {
                MaxText = $"{max:F1}";
                MinText = $"{min:F1}";
                Sigma2Text = $"{sigma2:F1}";
            }

            // Percent and auto-target modes centre on the mean; otherwise the product target is
            // used.
            Target = IsPercent || IsAutoTarget ? Average : profileParam.Target;
            double tolerance = Target * profileParam.TolerancePercent;
            ToleranceYMax = Target + tolerance;
            ToleranceYMin = Target - tolerance;
            Tolerance2YMax = Target + tolerance * 2;
            Tolerance2YMin = Target - tolerance * 2;
            // With Target 100, TolerancePercent 0.05 and YRangePercent 3, the bands are 95..105
            // and 90..110 and the axis runs from 85 to 115.
            YMax = Target + tolerance * graphparam.YRangePercent;
            YMin = Target - tolerance * graphparam.YRangePercent;

            // A new collection is built on each Show. The first series must stay a Column2Series,
            // because the axis-crossing binding to Target is set on it.
            Series = CreateSeries();
            ((Column2Series)Series[0]).SetBinding(Column2Series.YAxisCrossingProperty, new Binding(nameof(Target)) { Source = this });
        }

        protected virtual SeriesCollection CreateSeries()
        {
            return new SeriesCollection
            {
                new Column2Series
                {
                    Title = "扫描图",
                    Values = Values,
                    StrokeThickness = 1,
                    Stroke = new SolidColorBrush(Colors.Black),
                    PointGeometry = null,
                    Configuration = Mapper
                }
            };
        }
    }

    /// <summary>
    /// 对比图: 扫描图上再画出它之前的一幅
    /// </summary>
    public class ScanGraph2Vm : ScanGraphVm
    {
        public DateTime Time2 { get; set; }

        ChartValues<double> Values2 { get; } = new ChartValues<double>();
        /// <summary>
        /// Uses the same index + 1 mapping as the bars, so both series line up position by
        /// position.
        /// </summary>
        object Mapper2 = Mappers.Xy<double>().X((value, index) => index + 1).Y((value, index) => value);

        protected override void Update()
        {
            GetFrame(graphparam.Number, scanData =>
            {
                Show(scanData);
                // The previous frame is requested as ID minus 1 with the same Mix, and only after
                // the current frame arrives.
                GetFrame(scanData.ID - 1, previous =>
                {
                    Time2 = previous.Time;
                    Values2.Clear();
                    Values2.AddRange(previous.Thicks);
                });
            });
        }

        protected override SeriesCollection CreateSeries()
        {
            var series = base.CreateSeries();
            series.Add(new LineSeries
            {
                Title = "曲线图",
                Values = Values2,
                StrokeThickness = 3,
                Stroke = new SolidColorBrush(Colors.DarkBlue),
                Fill = new SolidColorBrush(Colors.Transparent),
                PointGeometry = null,
                Configuration = Mapper2
            });
            return series;
        }
    }
}
