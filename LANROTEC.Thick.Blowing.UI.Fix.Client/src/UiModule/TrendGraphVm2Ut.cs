/*
 * Builds a trend chart model that fills itself in the constructor with 200 generated samples,
 * spaced 30 seconds apart around a target of 150, and then derives summary statistics and
 * tolerance bands from them. Every public property raises PropertyChanged only when its value
 * changes. Three LiveCharts mappers plot each sample by its index: the sigma-to-value ratio as a
 * positive area, the same ratio mirrored as a negative area, and the raw value. The fill functions
 * colour each point by comparing its ratio with the two tolerance bands at draw time, and the X
 * formatter turns an index back into that sample's time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using System.Linq;
using LiveCharts;
using LiveCharts.Configurations;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.ControlLibrary.Themes;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public partial class TrendGraphVm2Ut : INotifyPropertyChanged
    {
        /// <summary>
        /// Axis limits and tolerances start as NaN. Any comparison with NaN is false, so a fill
        /// evaluated before the tolerances are set falls through to the third colour.
        /// </summary>
        private double ytop = double.NaN;
        private double ybottom = double.NaN;
        private double ytoptol = double.NaN;
        private double ybottomtol = double.NaN;
        private double ytoptol2 = double.NaN;
        private double ybottomtol2 = double.NaN;
        private double xmax = double.NaN;
        private Func<double, string> YTitle;
        private Func<double, string> XTitle;
        private double average = double.NaN;
        private double max = double.NaN;
        private double min = double.NaN;
        /// <summary>
        /// Starts at 2, the same value the constructor assigns, so that assignment raises no
        /// notification.
        /// </summary>
        private int mix = 2;
        private DateTime beginTime;
        private DateTime endTime;
        private int remainT;
        private bool isNewest;
        private bool isLoading;
        /// <summary>
        /// The fill functions index entries 0 to 2, so Styles.AreaColors must supply at least three
        /// brushes or the list indexer throws.
        /// </summary>
        private List<Brush> AreaColors;
        /// <summary>
        /// The mappers are stored as object and exposed through the Mapper properties.
        /// </summary>
        private object MapPositive;
        private object MapNegative;
        private object MapValue;

        /// <summary>
        /// Raised by RaisePropertyChanged from every property setter.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Public Properties

        /// <summary>
        /// Yaxis max limit
        /// </summary>
        public double YMax
        {
            get => ytop;
            set
            {
                // NaN never equals itself, so assigning NaN again still raises the notification;
                // the same holds for the other double setters.
                if (ytop == value)
                {
                    return;
                }
                ytop = value;
                this.RaisePropertyChanged(nameof(YMax));
            }
        }

        /// <summary>
        /// Yaxis min limit
        /// </summary>
        public double YMin
        {
            get => ybottom;
            set
            {
                if (ybottom == value)
                {
                    return;
                }

                ybottom = value;
                this.RaisePropertyChanged(nameof(YMin));
            }
        }

        /// <summary>
        /// Tolerance max limit
        /// </summary>
        public double ToleranceYMax
        {
            get => ytoptol;
            set
            {
                if (ytoptol == value)
                {
                    return;
                }

                ytoptol = value;
                this.RaisePropertyChanged(nameof(ToleranceYMax));
            }
        }

        /// <summary>
        /// Tolerance min limit
        /// </summary>
        public double ToleranceYMin
        {
            get => ybottomtol;
            set
            {
                if (ybottomtol == value)
                {
                    return;
                }

                ybottomtol = value;
                this.RaisePropertyChanged(nameof(ToleranceYMin));
            }
        }

        /// <summary>
        /// Second tolerance max limit
        /// </summary>
        public double Tolerance2YMax
        {
            get => ytoptol2;
            set
            {
                if (ytoptol2 == value)
                {
                    return;
                }

                ytoptol2 = value;
                this.RaisePropertyChanged(nameof(Tolerance2YMax));
            }
        }

        /// <summary>
        /// Second tolerance min limit
        /// </summary>
        public double Tolerance2YMin
        {
            get => ybottomtol2;
            set
            {
                if (ybottomtol2 == value)
                {
                    return;
                }

                ybottomtol2 = value;
                this.RaisePropertyChanged(nameof(Tolerance2YMin));
            }
        }

        /// <summary>
        /// Xaxis max limit
        /// </summary>
        public double XMax
        {
            get => xmax;
            set
            {
                if (xmax == value)
                {
                    return;
                }
                xmax = value;
                this.RaisePropertyChanged(nameof(XMax));
            }
        }

        /// <summary>
        /// Formatter Of Y
        /// </summary>
        public Func<double, string> YFormatter
        {
            get => YTitle;
            private set
            {
                // Delegate Equals compares target and method, so reassigning the same method group
                // on the same instance is ignored.
                if (Equals(YTitle, value))
                {
                    return;
                }
                YTitle = value;
                this.RaisePropertyChanged(nameof(YFormatter));
            }
        }

        /// <summary>
        /// Formatter Of X
        /// </summary>
        public Func<double, string> XFormatter
        {
            get => XTitle;
            private set
            {
                if (Equals(XTitle, value))
                {
                    return;
                }
                XTitle = value;
                this.RaisePropertyChanged(nameof(XFormatter));
            }
        }

        /// <summary>
        /// Average of Data
        /// </summary>
        public double Average
        {
            get => average;
            private set
            {
                if (average == value)
                {
                    return;
                }
                average = value;
                this.RaisePropertyChanged(nameof(Average));
            }
        }

        /// <summary>
        /// Max of Data
        /// </summary>
        public double Max
        {
            get => max;
            private set
            {
                if (max == value)
                {
                    return;
                }
                max = value;
                this.RaisePropertyChanged(nameof(Max));
            }
        }

        /// <summary>
        /// Min of Data
        /// </summary>
        public double Min
        {
            get => min;
            private set
            {
                if (min == value)
                {
                    return;
                }
                min = value;
                this.RaisePropertyChanged(nameof(Min));
            }
        }

        /// <summary>
        /// Mix of Data
        /// </summary>
        public int Mix
        {
            get => mix;
            private set
            {
                if (mix == value)
                {
                    return;
                }
                mix = value;
                this.RaisePropertyChanged(nameof(Mix));
            }
        }

        /// <summary>
        /// Datas
        /// </summary>
        public ChartValues<TrendValue> Values
        {
            // Get-only and created once. The constructor clears and refills this collection, and
            // FormatX reads it by index.
            get;
        } = new ChartValues<TrendValue>();

        /// <summary>
        /// Begin Time
        /// </summary>
        public DateTime BeginTime
        {
            get => beginTime;
            private set
            {
                if (DateTime.Equals(beginTime, value))
                {
                    return;
                }
                beginTime = value;
                this.RaisePropertyChanged(nameof(BeginTime));
            }
        }

        /// <summary>
        /// End Time
        /// </summary>
        public DateTime EndTime
        {
            get => endTime;
            private set
            {
                if (DateTime.Equals(endTime, value))
                {
                    return;
                }
                endTime = value;
                this.RaisePropertyChanged(nameof(EndTime));
            }
        }

        /// <summary>
        /// Data Id
        /// </summary>
        public long Id
        {
            get => id;
            private set
            {
                if (id == value)
                {
                    return;
                }
                id = value;
                this.RaisePropertyChanged(nameof(Id));
            }
        }
        /// <summary>
        /// The constructor overwrites this initial value through Id.
        /// </summary>
        private long id = 1231221;

        /// <summary>
        /// Remaining time of auto request newest datas.
        /// </summary>
        public int AutoKeepNewestTimeRemaining
        {
            get => remainT;
            private set
            {
                if (remainT == value)
                {
                    return;
                }
                remainT = value;
                this.RaisePropertyChanged(nameof(AutoKeepNewestTimeRemaining));
            }
        }

        /// <summary>
        /// Is Newest datas
        /// </summary>
        public bool IsNewest
        {
            get => isNewest;
            private set
            {
                if (isNewest == value)
                {
                    return;
                }
                isNewest = value;
                this.RaisePropertyChanged(nameof(IsNewest));
            }
        }

        /// <summary>
        /// Is Loading
        /// </summary>
        public bool IsLoading
        {
            get => isLoading;
            private set
            {
                if (isLoading == value)
                {
                    return;
                }
                isLoading = value;
                this.RaisePropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Property of mapper positive 
        /// </summary>
        public object MapperPositive
        {
            get => MapPositive;
            private set
            {
                if (object.Equals(MapPositive, value))
                {
                    return;
                }
                MapPositive = value;
                this.RaisePropertyChanged(nameof(MapperPositive));
            }
        }

        /// <summary>
        /// Property of mapper negative 
        /// </summary>
        public object MapperNegative
        {
            get => MapNegative;
            private set
            {
                if (object.Equals(MapNegative, value))
                {
                    return;
                }
                MapNegative = value;
                this.RaisePropertyChanged(nameof(MapperNegative));
            }
        }

        /// <summary>
        /// Property of mapper value
        /// </summary>
        public object MapperValue
        {
            get => MapValue;
            private set
            {
                if (object.Equals(MapValue, value))
                {
                    return;
                }
                MapValue = value;
                this.RaisePropertyChanged(nameof(MapperValue));
            }
        }
        #endregion Public Properties

        /// <summary>
        /// The mappers and formatters are assigned before any samples exist. Their lambdas read
        /// Values and the tolerance properties only when called, so the later assignments in this
        /// constructor take effect.
        /// </summary>
        public TrendGraphVm2Ut()
        {
            AreaColors = new List<Brush>();
            AreaColors.AddRange(Styles.AreaColors);

            YFormatter = FormatY;
            XFormatter = FormatX;

            // X is the sample's position in Values, not its time, so axis labels depend on FormatX
            // mapping the index back to a time. Y is Sigma/Value in double arithmetic, so a Value
            // of 0 yields infinity or NaN rather than throwing.
            MapperPositive = Mappers.Xy<TrendValue>()
                .X((value, index) => index)
                .Y(value => value.Sigma / value.Value)
                .Fill(GetPositiveFill);
            // Mirrors the positive series below zero so the band is symmetric. It uses its own
            // fill function, but that function applies the same thresholds to the unsigned ratio.
            MapperNegative = Mappers.Xy<TrendValue>()
                .X((value, index) => index)
                .Y(value => -value.Sigma / value.Value)
                .Fill(GetNegativeFill);
            // Plots the raw measurement, without a fill function.
            MapperValue = Mappers.Xy<TrendValue>()
                .X((value, index) => index)
                .Y(value => value.Value);

            // Values is new at this point; clearing keeps the generator below from appending to
            // anything left over.
            Values.Clear();

            double target = 150;
            double tolerance = 0.05;
            double yRange = 3;
            int count = 200;
            DateTime now = DateTime.Now;
            TimeSpan interval = TimeSpan.FromSeconds(30);
            DateTime time = now;
            int dataId = 312456;
            Random random = new Random();
            IEnumerable<double> sigmas;

            // Time advances in the loop header, so the first sample is stamped at now and the last
            // at now plus 199 × 30 s, which is 99.5 minutes later.
            for (int i = 0; i < count; i++, time += interval)
            {
                TrendValue trendValue = new TrendValue();
                trendValue.Time = time;
                // The offset is (r − 0.5) × 150 × 0.05 × 0.5, which lies within ±1.875, so each
                // value falls in [148.125, 151.875).
                trendValue.Value = target + (random.NextDouble() - 0.5) * target * tolerance * 0.5;
                // The sine term is 0 at i = 0 and peaks at 1 when i = 100, so sigma is at most
                // 22.5 × r. Near the middle the ratio can reach about 22.5/148.125 ≈ 0.15, which
                // exceeds both tolerance bands.
                trendValue.Sigma = Math.Sin(i * Math.PI / count) * 3 * target * tolerance * random.NextDouble();
                Values.Add(trendValue);
            }

            // Matches the index-based X mapping, since indices run from 0 to 199.
            XMax = count;
            Mix = 2;
            // First and Last throw on an empty sequence; the loop always adds 200 items first.
            BeginTime = Values.First().Time;
            EndTime = Values.Last().Time;
            Id = dataId;

            // These statistics use twice the plotted ratio, so sigma 7.5 on value 150 gives 0.1.
            // The query is lazy and is enumerated once each by the average, Max and Min calls
            // below.
            sigmas = Values.Select(v => 2 * v.Sigma / v.Value);
            Average = Misc.Enumerable.AverageNoNull(sigmas);
            Max = sigmas.Max();
            Min = sigmas.Min();

            // Each band is derived from the one set just before. With tolerance 0.05, the inner
            // band is ±0.05, the outer band is ±0.1 and the Y axis spans ±0.15.
            ToleranceYMax = tolerance;
            ToleranceYMin = -ToleranceYMax;
            Tolerance2YMax = ToleranceYMax * 2;
            Tolerance2YMin = -Tolerance2YMax;
            YMax = ToleranceYMax * yRange;
            YMin = -YMax;
        }

        /// <summary>
        /// Y tick labels use one decimal place in the current culture.
        /// </summary>
        private string FormatY(double y)
        {
            return y.ToString("F1");
        }

        private string FormatX(double x)
        {
            // The cast truncates toward zero, so 12.7 becomes 12, and -0.5 becomes 0, which passes
            // the range check.
            int index = (int)x;
            if (index < Values.Count() && index >= 0)
            {
                // Labels show hour and minute only, so samples 30 seconds apart share a label in
                // pairs.
                return Values[index].Time.ToString("HH:mm");
            }
            else
            {
                // Indices outside the data get an empty label instead of throwing.
                return "";
            }
        }

        /// <summary>
        /// Uses the same Sigma/Value ratio as the positive mapper, so the colour matches the
        /// plotted height. For example, 0.12 is beyond the outer band and gets colour 0, 0.07 gets
        /// colour 1 and 0.03 gets colour 2.
        /// </summary>
        private object GetPositiveFill(TrendValue value)
        {
            double ratio = value.Sigma / value.Value;
            // Both signs are tested, so only the magnitude of the ratio decides the colour.
            if (ratio > Tolerance2YMax || ratio < -Tolerance2YMax)
            {
                return AreaColors[0];
            }
            else if (ratio > ToleranceYMax || ratio < -ToleranceYMax)
            {
                return AreaColors[1];
            }
            else
            {
                return AreaColors[2];
            }
        }

        private object GetNegativeFill(TrendValue value)
        {
            // Uses the positive ratio rather than the negated plotted Y. The symmetric band tests
            // make each negative point match its positive twin.
            double ratio = value.Sigma / value.Value;
            if (ratio > Tolerance2YMax || ratio < -Tolerance2YMax)
            {
                return AreaColors[0];
            }
            else if (ratio > ToleranceYMax || ratio < -ToleranceYMax)
            {
                return AreaColors[1];
            }
            else
            {
                return AreaColors[2];
            }
        }

        /// <summary>
        /// The null-conditional call makes raising a no-op when nothing has subscribed.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
