/*
 * Keeps a sliding window of at most 100 trend points read from a bulk database service and hands
 * them to LiveCharts as a plus/minus band of 2·Sigma/Value and as a raw value series. Init stores
 * its dependencies, sets the axis limits, asks for the newest window, subscribes to change events
 * and starts a one-second timer. Every request goes through GetTrend with GetTrendReponse as the
 * callback; IsLoading stops requests from overlapping, and Id holds the scan id of the last
 * response. Browsing with Search, Seatch, PreView or NextView clears IsNewest and starts a
 * 60-second countdown, after which the timer returns the view to the newest data.
 */
using LANROTEC.Thick.Blowing.Common;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.UI.Fix.Client.Themes;

using FObjBase;

using LiveCharts.Configurations;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using LiveCharts;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public class TrendGraphVm2 : ITrendGraphVm2, INotifyPropertyChanged
    {
		private const int MARKNO_TEXTUP = 1;

        /// <summary>
        /// Seconds of browsing allowed before Timer_Tick jumps back to the newest data; one second
        /// is taken off per tick.
        /// </summary>
        private const int AutoKeepTotalSec = 60;

        /// <summary>
        /// Maximum number of points kept in Values; it is also the X axis length and the Count of
        /// full-window requests.
        /// </summary>
        private const int Len = 100;

        /// <summary>
        /// Kept oldest first, because each response is reversed before it is appended; a point's
        /// index is its X coordinate.
        /// </summary>
        public LiveCharts.ChartValues<TrendValue> Values { get; } = new ChartValues<TrendValue>();

		/// <summary>
		/// Set by UpdateY and NaN until Init runs.
		/// </summary>
		public double YMax { get; set; } = double.NaN;
        public double YMin { get; set; } = double.NaN;

        /// <summary>
        /// Inner band limits used by the fill mappers; the Tolerance2 pair below is the outer band
        /// at twice the tolerance.
        /// </summary>
        public double ToleranceYMax { get; set; } = double.NaN;
        public double ToleranceYMin { get; set; } = double.NaN;

        public double Tolerance2YMax { get; set; } = double.NaN;
        public double Tolerance2YMin { get; set; } = double.NaN;

        public double XMax { get; set; } = double.NaN;

        public Func<double, string> YFormatter { get; set; }
        public Func<double, string> XFormatter { get; set; }
        public Func<double, string> YFormatter2 { get; set; }

        /// <summary>
        /// Statistics of 2·Sigma/Value over the loaded points, recomputed after each non-empty
        /// response.
        /// </summary>
        public double Average { get; private set; } = double.NaN;
        public double Max { get; private set; } = double.NaN;
        public double Min { get; private set; } = double.NaN;
        public int Mix { get; private set; } = 2;



        public DateTime BeginTime { get; private set; }
        public DateTime EndTime { get; private set; }



        /// <summary>
        /// A value of -1 makes the next LastScanDataId change reload a full window instead of
        /// fetching only the new points.
        /// </summary>
        public long Id { get; private set; } = -1;

        public int AutoKeepNewestTimeRemaining { get; private set; }

        public bool IsNewest { get; private set; }

        /// <summary>
        /// Set before each GetTrend call and cleared in the callback or on disconnect; while set,
        /// every new request is dropped.
        /// </summary>
        public bool IsLoading { get; private set; }




        public object MapperPositive { get; private set; }
        public object MapperNegative { get; private set; }
        public object MapperValue { get; private set; }


        private List<Brush> AreaColors;

        public TrendGraphVm2()
        {
            AreaColors = Themes.Colors.AreaColors;
            // Shows the ratio as a percentage with one decimal, right-aligned to six characters.
            YFormatter = (y) => string.Format("{0,6:P1}", y);
            YFormatter2 = (y) => string.Format("{0,6:F1}", y);
            XFormatter = XFormatter2;

            // Upper half of the band. The fill colour comes from how far the point's ratio lies
            // outside the tolerance bands.
            MapperPositive = Mappers.Xy<TrendValue>()
                .X((value, index) => index)
                .Y((value) => 2 * value.Sigma / value.Value)
                .Fill((value) => {
					// Example with tolerance 0.01, so the outer band is 0.02: a ratio of 0.03 gets
					// the unnormal colour, 0.015 gets the normal solid colour, and 0.005 gets the
					// outline colour.
					if (2*value.Sigma/value.Value > Tolerance2YMax || 2*value.Sigma/value.Value < -Tolerance2YMax) {
						return AreaColors[(int)Themes.Color.Trend_UnnormalSolid];
                    } else if(2 * value.Sigma / value.Value > ToleranceYMax || 2 * value.Sigma / value.Value < -ToleranceYMax)
                    {
						return AreaColors[(int)Themes.Color.Trend_NormalSolid];
                    } else
                    {
						return AreaColors[(int)Themes.Color.Trend_NormalOutLine];
                    }

                });
            
			// Mirror of the upper half below zero; the fill tests the positive ratio, so both
			// halves of a point share one colour.
			MapperNegative = Mappers.Xy<TrendValue>()
                .X((value, index) => index)
                .Y((value) => -2 * value.Sigma / value.Value)
                .Fill((value) =>
                {
					if (2 * value.Sigma / value.Value > Tolerance2YMax || 2 * value.Sigma / value.Value < -Tolerance2YMax) {
						return AreaColors[(int)Themes.Color.Trend_UnnormalSolid];
					} else if (2 * value.Sigma / value.Value > ToleranceYMax || 2 * value.Sigma / value.Value < -ToleranceYMax) {
						return AreaColors[(int)Themes.Color.Trend_NormalSolid];
					} else {
						return AreaColors[(int)Themes.Color.Trend_NormalOutLine];
					}
                });

            MapperValue = Mappers.Xy<TrendValue>()
                .X((value, index) => index)
                .Y(value => value.Value);
        }




        /// <summary>
        /// Must be called before any other public method, since those read bulkDb and graphparam
        /// without checks.
        /// </summary>
        public void Init(TrendGraphItemParam2 graphparam, IBulkDbService bulkDb, BlowingFixProfileParam profileParam)
        {
            this.graphparam = graphparam;
            this.bulkDb = bulkDb;
            this.profileParam = profileParam;

            Init();
        }

        private void Init()
        {
            Misc.BindingOperations.SetBinding(graphparam, "Mix", this, "Mix");

            UpdateY();
            UpdateX();

            // Setting Id to -1 means that if ToNewest returns early because there is no
            // connection, the later connect event still loads a full window.
            Values.Clear();

            Id = -1;
            IsNewest = true;
            ToNewest();

            bulkDb.PropertyChanged += BulkDb_PropertyChanged;
            graphparam.PropertyChanged += Graphparam_PropertyChanged;
            profileParam.PropertyChanged += ProfileParam_PropertyChanged;


            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        /// <summary>
        /// Only counts while browsing. If ToNewest skips its request because the client is loading
        /// or disconnected, the count stays at 0 and the call is retried on each tick.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (!IsNewest)
            {
                if (AutoKeepNewestTimeRemaining > 0)
                {
                    AutoKeepNewestTimeRemaining--;
                }
                if (AutoKeepNewestTimeRemaining == 0)
                {
                    ToNewest();
                }
            }
        }

        private void ProfileParam_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(profileParam.TolerancePercent))
            {
                UpdateY();
            }
        }

        /// <summary>
        /// Changing Mix or Interval changes which points the service returns, so the newest window
        /// is fetched again.
        /// </summary>
        private void Graphparam_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(graphparam.Mix))
            {
                ToNewest();
            }
            else if (e.PropertyName == nameof(graphparam.YRangePercent))
            {
                UpdateY();
            }else if(e.PropertyName == nameof(graphparam.Interval))
            {
                ToNewest();
            }
        }

        /// <summary>
        /// Example: with TolerancePercent 0.02 and YRangePercent 3, the inner band is ±0.02, the
        /// outer band ±0.04, and the axis runs from -0.06 to 0.06.
        /// </summary>
        private void UpdateY()
        {
            double tolerance = profileParam.TolerancePercent;
            ToleranceYMax = tolerance;
            ToleranceYMin = -tolerance;

            Tolerance2YMax = tolerance * 2;
            Tolerance2YMin = -tolerance * 2;

            YMax = tolerance * graphparam.YRangePercent;
            YMin = -tolerance * graphparam.YRangePercent;
        }

        private void UpdateX()
        {
            XMax = Len;
        }

        /// <summary>
        /// When the connection comes back, missed points are fetched. When it drops, IsLoading is
        /// cleared so that a reply that never arrives does not block later requests.
        /// </summary>
        private void BulkDb_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(bulkDb.LastScanDataId))
            {
                Update4LastScanDataIdChanged();
            }else if(e.PropertyName == nameof(FObjServiceClient.IsConnected))
            {
                if (((FObjServiceClient)bulkDb).IsConnected)
                {
                    Update4LastScanDataIdChanged();
                }
                else
                {
                    IsLoading = false;
                }
            }
            
        }

        /// <summary>
        /// Labels the axis with the HH:mm time of the point at that index; positions outside the
        /// window get an empty label.
        /// </summary>
        private string XFormatter2(double x)
        {
            int index = (int)x;
            if (index >= Values.Count())
            {
                return "";
            } else if (index <0)
            {
                return "";
            }
            else
            {
                return Values[index].Time.ToString("HH:mm");
            }
        }


        private static string[] propertyname_updateMaxMinText = new string[] { nameof(Average), nameof(Max), nameof(Min) };

        private void UpdateAverage()
        {
            IEnumerable<double> ss = Values.Select(v => 2 * v.Sigma / v.Value);
            // NaN ratios, such as from 0/0, are left out; with none left, all three values are
            // NaN.
            var ss2 = ss.Where(v => !double.IsNaN(v));

            if (ss2.Count() > 0)
            {
                Average = ss2.Average();
                Max = ss2.Max();
                Min = ss2.Min();
            }
            else
            {
                Average = double.NaN;
                Max = double.NaN;
                Min = double.NaN;
            }
        }

        private void Update4LastScanDataIdChanged()
        {
            // Incremental updates happen only while following the newest data, connected and not
            // already loading.
            if (!IsConnected)
            {
                return;
            }
            if (IsLoading)
            {
                return;
            }

            if (!IsNewest)
            {
                return;
            }

            int count;

            if (Id == -1)
            {//原来
                 count = Len;
                Values.Clear();
            }
            else
            {//新的
                // Example: with LastScanDataId 1050, Id 1000 and Interval 10, this gives 5 new
                // points; the count is capped at Len, and a result of 0 means nothing new arrived.
                count = (int)(bulkDb.LastScanDataId - Id);
                count /= graphparam.Interval;

                
                if (count > Len)
                {
                    count = Len;
                }
            }


            if (count == 0)
                return;


            IsLoading = true;
            // Id 0 asks for the points ending at the latest scan.
            bulkDb.GetTrend(new Pack_GetTrendRequest() { Id = 0, Mix = graphparam.Mix, Interval= graphparam.Interval, Count = count }, GetTrendReponse, this);
        }

        private void GetTrendReponse(object asyncContext, object retData)
        {
            IsLoading = false;
            var reponse = (Pack_GetTrendReponse)retData;
            if (reponse.Values != null && reponse.Values.Count() > 0)
            {
                // Reversed in place so the block is oldest first, as the time comparison and
                // BeginTime/EndTime below assume.
                reponse.Values.Reverse();

                //delete 后面重叠的
                if(Values.Count() > 0)
                {
                    // If the new block does not start after the current last point, the two do not
                    // join up, so the old window is replaced instead of extended.
                    if(reponse.Values.First().Time <= Values.Last().Time)
                    {
                        Values.Clear();
                    }

                    
                    
                }


                Values.AddRange(reponse.Values);

                // Trims from the front to keep at most Len points; for example, 98 existing plus 5
                // new removes the 3 oldest.
                int removeCount = Values.Count() - Len;
                for (int i = 0; i < removeCount; i++)
                {
                    Values.RemoveAt(0);
                }

                Id = reponse.ScanDataId;
                BeginTime = Values.First().Time;
                EndTime = Values.Last().Time;
                // The latest scan id rounded down to a multiple of Interval, e.g. 1057 with
                // Interval 10 gives 1050. If the reply is behind it while still in newest mode,
                // the remaining points are fetched at once.
                long idmax = graphparam.Interval * (bulkDb.LastScanDataId / graphparam.Interval);
                if (Id == idmax)
                    IsNewest = true;
                else if (IsNewest)
                    Update4LastScanDataIdChanged();
                else
                    IsNewest = false;

                UpdateAverage();

            }
            else
            {
                long idmax = graphparam.Interval * (bulkDb.LastScanDataId / graphparam.Interval);
                if (Id == idmax)
                    IsNewest = true;
                else
                    IsNewest = false;
            }
        }


        /// <summary>
        /// Ids of zero or less are ignored, so PreView near the start of the data does nothing.
        /// </summary>
        public void Search(long lastId)
        {
            if (lastId <= 0)
            { 
                return;
            }


            if (!IsConnected)
            {
                return;
            }
            if (IsLoading)
            {
                return;
            }

            AutoKeepNewestTimeRemaining = AutoKeepTotalSec;
            IsNewest = false;


            IsLoading = true;
            bulkDb.GetTrend(new Pack_GetTrendRequest() { Id = lastId, Mix = graphparam.Mix, Interval = graphparam.Interval, Count = Len }
                , GetTrendReponse, this);
        }

        /// <summary>
        /// Assumes the service passed to Init is an FObjServiceClient; any other type throws here.
        /// </summary>
        private bool IsConnected => ((FObjServiceClient)bulkDb).IsConnected;

        /// <summary>
        /// Same as Search, but the service looks up the window ending at a given time.
        /// </summary>
        public void Seatch(DateTime lastTime)
        {
            if (!IsConnected)
            {
                return;
            }
            if (IsLoading)
            {
                return;
            }


            AutoKeepNewestTimeRemaining = AutoKeepTotalSec;
            IsNewest = false;


            IsLoading = true;
            bulkDb.GetTrend(new Pack_GetTrendRequest() { 
                Mix = graphparam.Mix, Interval = graphparam.Interval, Count = Len, IsSearchByTime = true, Time = lastTime }, GetTrendReponse, this);
        }

        public void PreView()
        {
            // Example: with Id 1050 and Interval 10, this asks for the window ending at id 50.
            Search(Id - Len * graphparam.Interval);
        }

        public void NextView()
        {
            Search(Id + Len * graphparam.Interval);
        }

        /// <summary>
        /// Requests the latest Len points and sets IsNewest first, so the callback compares the
        /// reply with idmax and keeps following new data.
        /// </summary>
        public void ToNewest()
        {
            if (!IsConnected)
            {
                return;
            }

            if (IsLoading)
            {
                return;
            }


            IsNewest = true;

            IsLoading = true;
            bulkDb.GetTrend(new Pack_GetTrendRequest() { Id = 0, Mix = graphparam.Mix, Interval = graphparam.Interval, Count = Len }
                , GetTrendReponse, this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

		private IBulkDbService bulkDb;

		private BlowingFixProfileParam profileParam;

		private TrendGraphItemParam2 graphparam;

		private DispatcherTimer timer;
	}
}
