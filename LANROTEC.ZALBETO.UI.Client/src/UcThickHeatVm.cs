/*
 * View model for a chart that shows one stored thickness-and-heat frame, chosen by Number and
 * loaded through the bulk database service. Init stores the service, binds LastId, loads the first
 * frame, and only then subscribes to its own PropertyChanged, so later Number changes trigger a
 * reload. Each load copies the frame's fields, recomputes averages, and refills the three chart
 * series in place. The load callback then writes the frame's real ID back into Number while
 * IsSkipNumberChanged is set, which keeps that write from starting another load. The stable-frame
 * commands set one-shot flags that the next load reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using LANROTEC.ZALBETO.Common;
using LANROTEC.ZALBETO.Server.Model;
using FObjBase;
using GalaSoft.MvvmLight.Command;
using LiveCharts;
using LiveCharts.Configurations;
using Misc;
using MyMath = LANROTEC.ZALBETO.Common.MyMath;
using LANROTEC.ZALBETO.IService;
using IBulkDbService = LANROTEC.ZALBETO.IService.IBulkDbService;
using LANROTEC.Thick.Blowing.IService;
using PropertyChanged;

namespace LANROTEC.ZALBETO.UI.Client
{
    public class UcThickHeatVm : INotifyPropertyChanged
    {
        /// <summary>
        /// Mark passed with this instance to PollModule when a frame load is queued.
        /// </summary>
        const int MARKNO_UPDATEFRAME = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        public Func<double, string> YFormatter { get; private set; }
        /// <summary>
        /// Points are plotted at X = index + 1, so the axis needs count + 1 to show the last point;
        /// a load sets it from the frame's thickness count.
        /// </summary>
        public int XMax { get; set; } = 100 + 1;

        /// <summary>
        /// Half of MaxHeat, so the Y axis is symmetric about zero; for example, MaxHeat 100 gives a
        /// range of -50 to 50.
        /// </summary>
        public double YMax
        {
            get
            {
                return this.MaxHeat / 2;
            }

        }
        public double YMin
        {
            get
            {
                return -this.MaxHeat / 2;
            }

        }

        /// <summary>
        /// These collections are get-only and never replaced, only cleared and refilled, so the
        /// chart keeps the same instances.
        /// </summary>
        [DoNotNotify]
        public ChartValues<double> ThickPercents { get; } = new ChartValues<double>();
        [DoNotNotify]
        public ChartValues<int> Heats { get; } = new ChartValues<int>();
        [DoNotNotify]
        public ChartValues<int> PVs { get; } = new ChartValues<int>();

        /// <summary>
        /// Kp scales thickness percents at plot time through MapperThickPercents, so that mapper is
        /// notified as well; with Kp 3, a -2 % point plots at -6.
        /// </summary>
        [AlsoNotifyFor("MapperThickPercents")]
        public double Kp { get; set; } = 3;
        /// <summary>
        /// Last successfully loaded frame; it stays null until a load returns data, and a failed
        /// load leaves the previous one in place.
        /// </summary>
        public LANROTEC.ZALBETO.Server.Model.Lc_ThickHeat frame;
        private double maxHeat = 100;
        public double MaxHeat
        {
            get { return maxHeat; }
        }


        public object MapperHeats { get; private set; }
        public object MapperThickPercents { get; private set; }

        public string Title { get; set; }
        public long Id { get; set; }
        public long LastId { get; set; }
        public long Number { get; set; }
        public bool IsVaild { get; set; }
        public bool IsStable { get; set; }
        public DateTime Time { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsBackw { get; set; }
        public int OrgBoltNo { get; set; }
        public double FilmLength { get; set; }
        public TimeSpan RPeriod { get; set; }
        public DateTime HTime { get; set; }
        public double Average { get; set; }
        /// <summary>
        /// Heats Avg
        /// </summary>
        public double HSvAvg { get; set; }
        /// <summary>
        /// Pvs Avg
        /// </summary>
        public double HPvAvg { get; set; }
        public double Sigma2Percent { get; set; }


        /// <summary>
        /// Thickness points per heat channel; a load replaces it with the integer ratio of the two
        /// counts.
        /// </summary>
        public int BPC { get; set; } = 5;
        public RelayCommand PreCmd { get; }
        public RelayCommand NextCmd { get; }
        public RelayCommand PreStableCmd { get; }
        public RelayCommand NextStableCmd { get; }

        IBulkDbService bulkDbService;

        public UcThickHeatVm()
        {
            // Appends the degree sign and right-aligns the label in a six-character field.
            this.YFormatter = y => string.Format("{0,6}", (y.ToString() + '℃'));

            this.MapperHeats = Mappers.Xy<int>()
                .X((value, index) => index + 1)
                .Y((value, index) => value);

            this.MapperThickPercents = Mappers.Xy<double>()
                .X((value, index) => index + 1)
                .Y(value => value * this.Kp);

            this.PreCmd = new RelayCommand(Pre, false);

            this.NextCmd = new RelayCommand(Next, false);
            this.PreStableCmd = new RelayCommand(PreStable, false);
            this.NextStableCmd = new RelayCommand(NextStable, false);
        }
        /// <summary>
        /// Number is assigned before the handler is attached, so it does not trigger a second load
        /// next to the explicit UpdateFrame call.
        /// </summary>
        public void Init(string title, IBulkDbService bulkDbService,int number, double kp, int maxHeat)
        {
            this.bulkDbService = bulkDbService;
            this.Title = title;
            this.Kp = kp;
            this.maxHeat = maxHeat;

            bulkDbService.SetBinding("LastId", this, "LastId");
            this.Number = number;

            this.UpdateFrame();

            this.PropertyChanged += UcThickHeatVm_PropertyChanged;
        }

        private void UcThickHeatVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Number triggers a reload, and the flag suppresses the reload when the load
            // callback itself syncs Number to the loaded ID.
            if (e.PropertyName == "Number")
            {
                if (this.IsSkipNumberChanged)
                    return;
                this.UpdateFrame();
            }
        }

        public event Action FrameUpdated;
        public void UpdateFrame()
        {
            // The load is not run directly; it is handed to PollModule under this owner and
            // MARKNO_UPDATEFRAME.
            PollModule.Current.Poll_JustOnce(
                      () => { this._updateFrame(); },
                      this,
                      MARKNO_UPDATEFRAME);
        }
        /// <summary>
        /// IsGetStableFrame and IsPre are set by PreStable/NextStable just before Number changes
        /// and are read by the next load.
        /// </summary>
        private bool IsGetStableFrame;
        private bool IsPre;
        private bool IsSkipNumberChanged;
        private void _updateFrame()
        {
            // The flag is cleared at once, so only the load started by a stable command searches
            // for a stable frame, with IsPre giving the direction.
            if (this.IsGetStableFrame)
            {
                this.IsGetStableFrame=false;
                this.bulkDbService.GetStableFrame(this.Number, this.IsPre, (asyncContext, retData) =>
                {
                    var r = retData as GetStableFrameReponse;
                    // When no frame comes back, the series and fields keep their old values and
                    // only IsVaild drops; FrameUpdated fires in both cases.
                    if (r.thickHeat != null)
                    {
                        this.frame = r.thickHeat;
                        this.Id = this.frame.ID;
                        this.Time = this.frame.Time;
                        this.EndTime = this.frame.EndTime;
                        this.IsBackw = frame.IsBackw;
                        this.RPeriod = frame.RPeriod;
                        this.OrgBoltNo = frame.OrgBoltNo;
                        this.FilmLength = frame.FilmLength;
                        this.Average = frame.Thicks.AverageNoNull();
                        // This is a ratio, not a percent: a mean of 50 and a sigma of 1 give 0.04.
                        this.Sigma2Percent = frame.Thicks.Sigma() / this.Average * 2;
                        this.HSvAvg = frame.Heats.Average();
                        this.HPvAvg = frame.PVs.Average();
                        var tp = this.GetThickPercents();

                        this.ThickPercents.Clear();
                        this.ThickPercents.AddRange(tp);

                        var svs = this.GetSVs();

                        this.Heats.Clear();
                        this.Heats.AddRange(svs);

                        svs = this.GetPVs();

                        this.PVs.Clear();
                        this.PVs.AddRange(svs);

                        this.IsStable = this.frame.IsStable;
                        this.HTime = frame.HTime;
                        // Integer division; for example, 100 thicknesses and 20 heats give 5.
                        this.BPC = this.frame.Thicks.Count() / this.frame.Heats.Count();

                        this.XMax = this.frame.Thicks.Count() + 1;
                        this.IsVaild = true;
                        // The returned ID may differ from the requested Number (a stable search
                        // moves past it), so Number is synced without reloading.
                        this.IsSkipNumberChanged = true;
                        this.Number = this.Id;
                        this.IsSkipNumberChanged = false;
                    }
                    else
                    {
                        this.IsVaild = false;
                    }
                    this.FrameUpdated?.Invoke();
                }, null);
            }
            else
            {
                // The plain path loads exactly the requested Number; the result is handled the
                // same way as in the stable path.
                this.bulkDbService.GetFrame(this.Number, (asyncContext, retData) =>
                {
                    var r = retData as GetFrameReponse;
                    if (r.thickHeat != null)
                    {
                        this.frame = r.thickHeat;
                        this.Id = this.frame.ID;
                        this.Time = this.frame.Time;
                        this.EndTime = this.frame.EndTime;
                        this.IsBackw = frame.IsBackw;
                        this.RPeriod = frame.RPeriod;
                        this.OrgBoltNo = frame.OrgBoltNo;
                        this.FilmLength = frame.FilmLength;
                        this.Average = frame.Thicks.AverageNoNull();
                        this.Sigma2Percent = frame.Thicks.Sigma() / this.Average * 2;
                        this.HSvAvg = frame.Heats.Average();
                        this.HPvAvg = frame.PVs.Average();
                        var tp = this.GetThickPercents();

                        this.ThickPercents.Clear();
                        this.ThickPercents.AddRange(tp);

                        var svs = this.GetSVs();

                        this.Heats.Clear();
                        this.Heats.AddRange(svs);

                        svs = this.GetPVs();

                        this.PVs.Clear();
                        this.PVs.AddRange(svs);

                        this.IsStable = this.frame.IsStable;
                        this.HTime = frame.HTime;
                        this.BPC = this.frame.Thicks.Count() / this.frame.Heats.Count();

                        this.XMax = this.frame.Thicks.Count() + 1;
                        this.IsVaild = true;
                        this.IsSkipNumberChanged = true;
                        this.Number = this.Id;
                        this.IsSkipNumberChanged = false;
                    }
                    else
                    {
                        this.IsVaild = false;
                    }
                    this.FrameUpdated?.Invoke();
                }, null);
            }
        }
        private void Next()
        {
            // Next stops at the service's LastId; Pre has no lower bound.
            if (this.Number < this.bulkDbService.LastId)
                this.Number += 1;
        }

        private void Pre()
        {
            this.Number -= 1;
        }
        private void NextStable()
        {
            // The flags must be set before Number changes, because that change is what queues the
            // load that reads them.
            this.IsGetStableFrame = true;
            this.IsPre = false;
            this.Number += 1;
        }

        private void PreStable()
        {
            this.IsGetStableFrame = true;
            this.IsPre = true;
            this.Number -= 1;
        }

        /// <summary>
        /// Rebuilds the profile in four steps. It first undoes the frame's own bolt map (NewNo to
        /// OldNo). It then mirrors the profile around the frame's origin bolt if asked, shifts it
        /// by the difference in origin bolts, and applies the requested map (OldNo to NewNo). Bolt
        /// numbers are 1-based and become 0-based keys, and a map that lists a number twice makes
        /// Dictionary.Add throw.
        /// </summary>
        public double[] GetThickPercents(int orgBoltNo, IEnumerable<BoltMapCell> boltmap, bool isReversed)
        {
            if (this.frame == null)
                return null;
            var vs = this.frame.Thicks;
            if (this.frame.Boltmap != null && this.frame.Boltmap.Count() != 0)
            {
                Dictionary<int, int> mapper = new Dictionary<int, int>();
                var mapcells = this.frame.Boltmap;
                for (int i = 0; i < mapcells.Count(); i++)
                    mapper.Add(mapcells.ElementAt(i).NewNo - 1, mapcells.ElementAt(i).OldNo - 1);
                vs = vs.Map(mapper);
            }

            if (isReversed)
            {
                vs = MyMath.ReverseX(vs, this.frame.OrgBoltNo - 1);
            }
            if (orgBoltNo != this.frame.OrgBoltNo)
            {
                vs = MyMath.Move(vs, orgBoltNo - this.frame.OrgBoltNo);
            }

            if (boltmap != null && boltmap.Count() != 0)
            {
                Dictionary<int, int> mapper = new Dictionary<int, int>();
                var mapcells = boltmap;
                for (int i = 0; i < mapcells.Count(); i++)
                    mapper.Add(mapcells.ElementAt(i).OldNo - 1, mapcells.ElementAt(i).NewNo - 1);
                vs = vs.Map(mapper);
            }


            // Each value becomes its percent deviation from the mean; a mean of 50 turns 51 into
            // 2. If the mean is NaN, the array stays all zeros.
            var vp = new double[vs.Count()];

            var x0 = vs.AverageNoNull();
            if (!double.IsNaN(x0))
            {
                for (int i = 0; i < vs.Count(); i++)
                {
                    vp[i] = (vs[i] - x0) / x0 * 100;
                }
            }
            return vp;
        }

        /// <summary>
        /// Passing the frame's own origin and map undoes and then reapplies the same map with no
        /// shift, which yields the frame's stored layout. This dereferences frame, so it needs a
        /// loaded frame.
        /// </summary>
        public double[] GetThickPercents()
        {
            return GetThickPercents(this.frame.OrgBoltNo, this.frame.Boltmap, false);
        }
        private int[] GetSVs()
        {
            var vs1 = frame.Heats;
            var vs2 = MyMath.OffsetAvgBe0(vs1);

            // The stretch factor is the same thickness-per-heat ratio that is stored in BPC.
            var vs3 = MyMath.ZoomIn(vs2, this.frame.Thicks.Count() / this.frame.Heats.Count());
            return vs3;
        }

        /// <summary>
        /// Returns a copy of the currently displayed heat series, not a recomputation from the
        /// frame.
        /// </summary>
        public int[] GetHeats()
        {
            return this.Heats.ToArray();
        }

        private int[] GetPVs()
        {
            var vs1 = frame.PVs;
            var vs2 = MyMath.OffsetAvgBe0(vs1);
            var vs3 = MyMath.ZoomIn(vs2, this.frame.Thicks.Count() / this.frame.Heats.Count());
            return vs3;
        }
    }
}
