/*
 * Compares two recorded thickness/heat frames and shows their per-bolt differences as chart
 * series, along with the range of the heat differences, a correlation value and a fitted slope.
 * Init stores the services, links their values to this view model through BindingOperations,
 * creates the two record view models and runs a first UpdateD. After that, a frame update or a
 * change to OrgBoltNo, Kp, HeatEffectCurve, IsUsedMap or IsReversed recomputes through CalDiff,
 * unless IsSkipUpdateD is set. Auto searches every starting bolt for the best correlation on a
 * background task, and Apply writes the local settings back to the services. Init must run before
 * any command, because the commands read the stored services.
 */
namespace LANROTEC.ZALBETO.UI.Client
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using LANROTEC.ZALBETO.Common;
    using LANROTEC.ZALBETO.IService;
    using IBulkDbService = LANROTEC.ZALBETO.IService.IBulkDbService;
    using LANROTEC.Thick.Blowing.IService;
    using LANROTEC.Thick.Base.UI;
    using LANROTEC.ControlLibrary;
    using LiveCharts;
    using LiveCharts.Configurations;
    using GalaSoft.MvvmLight.Command;
    using Misc;
    public partial class PgHeatAnalyseVm : INotifyPropertyChanged
    {
        /// <summary>
        /// Set once in the constructor, it appends "%" to the axis value and right-aligns the text
        /// to a width of 6, so labels such as "-50%" and "5%" line up.
        /// </summary>
        private Func<double, string> yFormatter;

        public Func<double, string> YFormatter
        {
            get { return yFormatter; }
            private set
            {
                if (Equals(yFormatter, value))
                    return;
                yFormatter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default of 101 matches a bolt count of 100. Init's binding replaces it with BoltCnt
        /// + 1, so the last bolt, plotted at x = BoltCnt, is not drawn on the chart edge.
        /// </summary>
        private int xMax = 101;

        public int XMax
        {
            get { return xMax; }
            set
            {
                if (xMax == value)
                    return;
                xMax = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// YMax and YMin are computed from MaxHeat and have no setters, so the MaxHeat setter
        /// raises their change notifications. For example, MaxHeat 100 gives an axis from -50 to
        /// 50.
        /// </summary>
        public double YMax
        {
            get { return MaxHeat / 2; }
        }

        public double YMin
        {
            get { return -MaxHeat / 2; }
        }

        /// <summary>
        /// UpdateD clears and refills these series on every recompute. The properties are get-only,
        /// so chart bindings keep pointing at the same collections.
        /// </summary>
        public ChartValues<double> ThickPercentDiffs { get; } = new ChartValues<double>();
        public ChartValues<double> HeatDiffs { get; } = new ChartValues<double>();
        public ChartValues<double> HeatDiffEffects { get; } = new ChartValues<double>();

        private object mapperHeats;

        public object MapperHeats
        {
            get { return mapperHeats; }
            private set
            {
                if (Equals(mapperHeats, value))
                    return;
                mapperHeats = value;
                OnPropertyChanged();
            }
        }

        private object mapperThickPercents;

        public object MapperThickPercents
        {
            get { return mapperThickPercents; }
            private set
            {
                if (Equals(mapperThickPercents, value))
                    return;
                mapperThickPercents = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default of 3.0 is the multiplier applied by MapperThickPercents when the chart plots
        /// thickness percent differences.
        /// </summary>
        private double kp = 3.0;

        public double Kp
        {
            get { return kp; }
            set
            {
                if (kp == value)
                    return;
                kp = value;
                // The mapper object itself does not change, but raising its name makes the chart
                // re-read it, so thickness points are rescaled by the new Kp. Kp is also in
                // propertyNames_updateD, so the change triggers a recompute as well.
                OnPropertyChanged(nameof(MapperThickPercents));
                OnPropertyChanged();
            }
        }

        private int maxHeat = 100;

        public int MaxHeat
        {
            get { return maxHeat; }
            set
            {
                if (maxHeat == value)
                    return;
                maxHeat = value;
                OnPropertyChanged(nameof(YMax));
                OnPropertyChanged(nameof(YMin));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is a local, editable copy of blowingService.Map, built from cloned cells by Init's
        /// binding. Edits, DelMap and TestMap affect only this copy until Apply writes it back.
        /// </summary>
        public ObservableCollection<BoltMapCell> BoltMap { get; } = new ObservableCollection<BoltMapCell>();

        private int orgBoltNo = 1;

        public int OrgBoltNo
        {
            get { return orgBoltNo; }
            set
            {
                if (orgBoltNo == value)
                    return;
                orgBoltNo = value;
                OnPropertyChanged();
            }
        }

        private bool isReversed = false;

        public bool IsReversed
        {
            get { return isReversed; }
            set
            {
                if (isReversed == value)
                    return;
                isReversed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CurrMaxMin, CurrHeatThickR and CurrKp start at -1. UpdateD resets them to -1 whenever
        /// CalDiff returns null, so -1 means "no valid result".
        /// </summary>
        private double currMaxMin = -1.0;

        public double CurrMaxMin
        {
            get { return currMaxMin; }
            set
            {
                if (currMaxMin == value)
                    return;
                currMaxMin = value;
                OnPropertyChanged();
            }
        }

        private double currHeatThickR = -1.0;

        public double CurrHeatThickR
        {
            get { return currHeatThickR; }
            set
            {
                if (currHeatThickR == value)
                    return;
                currHeatThickR = value;
                OnPropertyChanged();
            }
        }

        private double currKp = -1.0;

        public double CurrKp
        {
            get { return currKp; }
            set
            {
                if (currKp == value)
                    return;
                currKp = value;
                OnPropertyChanged();
            }
        }

        private bool isError = false;

        public bool IsError
        {
            get { return isError; }
            set
            {
                if (isError == value)
                    return;
                isError = value;
                OnPropertyChanged();
            }
        }

        private int[] heatEffectCurve;

        public int[] HeatEffectCurve
        {
            get { return heatEffectCurve; }
            set
            {
                if (Equals(heatEffectCurve, value))
                    return;
                heatEffectCurve = value;
                OnPropertyChanged();
            }
        }

        private bool isUsedMap;

        public bool IsUsedMap
        {
            get { return isUsedMap; }
            set
            {
                if (isUsedMap == value)
                    return;
                isUsedMap = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Auto sets this while it steps through many OrgBoltNo values, so the property-changed
        /// handler does not recompute for each one.
        /// </summary>
        private bool isSkipUpdateD = false;

        public bool IsSkipUpdateD
        {
            get { return isSkipUpdateD; }
            set
            {
                if (isSkipUpdateD == value)
                    return;
                isSkipUpdateD = value;
                OnPropertyChanged();
            }
        }

        private string autoMsg;

        public string AutoMsg
        {
            get { return autoMsg; }
            private set
            {
                if (string.Equals(autoMsg, value, StringComparison.Ordinal))
                    return;
                autoMsg = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Index 0 is initialised with offset 0 and index 1 with offset -1. CalDiff treats index 0
        /// as the current frame and index 1 as the previous one.
        /// </summary>
        public UcThickHeatVm[] ucThickHeatVms;

        IFeedbackHeatService feedback;
        public event PropertyChangedEventHandler PropertyChanged;

        public RelayCommand KpCollapseCmd { get; }
        public RelayCommand KpExpandCmd { get; }
        public RelayCommand LeftCmd { get; }
        public RelayCommand RightCmd { get; }
        public RelayCommand AutoCmd { get; }
        public RelayCommand ApplyCmd { get; }
        public RelayCommand TestMapCmd { get; }
        public RelayCommand DelMapCmd { get; }

        public PgHeatAnalyseVm()
        {
            YFormatter = (y) =>
              {
                  var str = y.ToString() + "%";
                  return string.Format("{0,6}", str);
              };

            // Both mappers plot a value at index i at x = i + 1, so points line up with 1-based
            // bolt numbers.
            MapperHeats = Mappers.Xy<double>()
                    .X((value, index) => index + 1) //and X will coerce to i + 1
                    .Y((value, index) => value);
            // The Y lambda reads Kp each time the chart evaluates it, not once when the mapper is
            // built. This is why Kp's setter signals a change on MapperThickPercents.
            MapperThickPercents = Mappers.Xy<double>()
                    .X((value, index) => index + 1)
                    .Y((value) => value * Kp);

            KpCollapseCmd = new RelayCommand(KpCollapse);
            KpExpandCmd = new RelayCommand(KpExpand);
            LeftCmd = new RelayCommand(Left);
            RightCmd = new RelayCommand(Right);
            AutoCmd = new RelayCommand(Auto);
            ApplyCmd = new RelayCommand(Apply);
            TestMapCmd = new RelayCommand(TestMap);
            DelMapCmd = new RelayCommand(DelMap);
        }

        IHeatBufService heatBuf;
        IHeatCellService heatCell;
        IBlowingService blowingService;
        IBlowingDetectService blowingDetectService;

        /// <summary>
        /// Call this once before using the commands. The Map binding rebuilds BoltMap from clones
        /// and leaves it empty when the service map is null.
        /// </summary>
        public void Init(IFeedbackHeatService feedback, IHeatBufService heatBuf, IHeatCellService heatCell, IBulkDbService bulkDbService,
            IBlowingService blowingService, IBlowingDetectService blowingDetectService)
        {
            this.feedback = feedback;
            this.heatBuf = heatBuf;
            this.heatCell = heatCell;
            this.blowingService = blowingService;
            this.blowingDetectService = blowingDetectService;

            BindingOperations.SetBinding(this.heatCell, nameof(this.heatCell.Kp), this, nameof(this.Kp));
            BindingOperations.SetBinding(this.heatCell, nameof(this.heatCell.MaxHeat), this, nameof(this.MaxHeat));
            BindingOperations.SetBinding(this.heatBuf, nameof(this.heatBuf.HeatEffectCurve), this, nameof(this.HeatEffectCurve));
            BindingOperations.SetBinding(blowingService, nameof(blowingService.OrgBoltNo), this, nameof(this.OrgBoltNo));
            BindingOperations.SetBinding(blowingService, nameof(blowingService.Map), () =>
             {
                 BoltMap.Clear();
                 if (blowingService.Map != null)
                 {
                     for (int j = 0; j < blowingService.Map.Count(); j++)
                     {
                         BoltMap.Add(blowingService.Map[j].Clone());
                     }
                 }
             });
            BindingOperations.SetBinding(blowingService, nameof(blowingService.IsUsedMap), this, nameof(this.IsUsedMap));


            // Each record view model receives the current Kp and MaxHeat at Init and follows later
            // changes through the two bindings. Its FrameUpdated event triggers a recompute here.
            ucThickHeatVms = new UcThickHeatVm[2];
            for (int i = 0; i < 2; i++)
            {
                ucThickHeatVms[i] = new UcThickHeatVm();
                ucThickHeatVms[i].Init($"记录{i + 1}", bulkDbService, 0 - i, Kp, MaxHeat);

                BindingOperations.SetBinding(this, nameof(Kp), ucThickHeatVms[i], nameof(Kp));
                BindingOperations.SetBinding(this, nameof(MaxHeat), ucThickHeatVms[i], nameof(MaxHeat));
                ucThickHeatVms[i].FrameUpdated += PgHeatAnalyseVm_FrameUpdated; 
            }

            // For example, 100 bolts gives XMax 101.
            BindingOperations.SetBinding(this.feedback, nameof(this.feedback.BoltCnt), () =>
             {
                 XMax = this.feedback.BoltCnt + 1;
             });

            // The handler is subscribed after the first UpdateD, so property changes raised while
            // Init runs do not each start a recompute; this single explicit call covers them.
            UpdateD();
            PropertyChanged += PgHeatAnalyseVm_PropertyChanged;
        }

        private void PgHeatAnalyseVm_FrameUpdated()
        {
            UpdateD();
        }

        /// <summary>
        /// MaxHeat is not in this list because it only changes the axis range. Kp is in it, so
        /// Auto's final Kp assignment is covered by the IsSkipUpdateD check.
        /// </summary>
        private string[] propertyNames_updateD = new string[] { nameof(OrgBoltNo), nameof(Kp), nameof(HeatEffectCurve) ,nameof(IsUsedMap),nameof(IsReversed)};
        private void PgHeatAnalyseVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (propertyNames_updateD.Contains(e.PropertyName))
            {
                if (IsSkipUpdateD)
                    return;
                UpdateD();
            }
        }

        /// <summary>
        /// Returns null when IsValid fails; UpdateD turns that into the error state. Thickness
        /// differences are current minus previous, while heat differences are previous minus
        /// current. The heat differences are centred on their mean, then filtered with
        /// heatEffectCurve to give heatEffects. The code assumes both records return at least
        /// BoltCnt values. A null boltmap or heatEffectCurve is passed straight through to the
        /// record view models and to the filter.
        /// </summary>
        CallDiffResult CalDiff(int orgBoltNo, bool isReversed, IEnumerable<BoltMapCell> boltmap, IEnumerable<double> heatEffectCurve)
        {
            if (!IsValid())
                return null;

            CallDiffResult res = new CallDiffResult();

            var thkPercents = ucThickHeatVms[0].GetThickPercents(orgBoltNo, boltmap, isReversed);
            var heats = ucThickHeatVms[0].GetHeats();

            var preThkPercents = ucThickHeatVms[1].GetThickPercents(orgBoltNo, boltmap, isReversed);
            var preHeats = ucThickHeatVms[1].GetHeats();

            int boltCnt = this.feedback.BoltCnt;
            res.thkPercentDiffs = new double[boltCnt];
            res.heatDiffs = new double[boltCnt];
            for (int i = 0; i < boltCnt; i++)
            {
                res.thkPercentDiffs[i] = thkPercents[i] - preThkPercents[i];
                res.heatDiffs[i] = preHeats[i] - heats[i];
            }

            // Removing the average keeps only the shape of the heat change. For example, heat
            // differences [2, 4, 6] have an average of 4 and become [-2, 0, 2], and maxmin is then
            // 4.
            double heatDiffAvg = res.heatDiffs.Average();
            for (int i = 0; i < boltCnt; i++)
            {
                res.heatDiffs[i] -= heatDiffAvg;
            }

            res.heatEffects = LANROTEC.ZALBETO.Common.MyMath.Filter(res.heatDiffs, heatEffectCurve);

            var min = res.heatDiffs.Min();
            var max = res.heatDiffs.Max();
            res.maxmin = max - min;
            // r relates the thickness differences to the filtered heat effects, not to the raw
            // heat differences. Auto picks the starting bolt that maximises this value.
            res.r = Misc.MyMath.Correl(res.thkPercentDiffs, res.heatEffects);

            // Only the slope is kept as the suggested Kp; the intercept b is discarded.
            Misc.MyMath.Linest(res.heatDiffs, res.thkPercentDiffs, out double kp, out double b);
            res.kp = kp;

            return res;
        }

        /// <summary>
        /// The series are cleared before CalDiff runs, so a failed calculation leaves the charts
        /// empty while IsError is set. BoltMap is passed only when IsUsedMap is true, and the
        /// integer effect curve is converted to doubles.
        /// </summary>
        void UpdateD()
        {
            ThickPercentDiffs.Clear();
            HeatDiffs.Clear();
            HeatDiffEffects.Clear();

            var res = CalDiff(OrgBoltNo, IsReversed, IsUsedMap ? BoltMap.ToArray() : null, HeatEffectCurve == null ? null : HeatEffectCurve.Select(d => (double)d));
            if (res != null)
            {
                ThickPercentDiffs.AddRange(res.thkPercentDiffs);
                HeatDiffs.AddRange(res.heatDiffs);
                HeatDiffEffects.AddRange(res.heatEffects);

                CurrMaxMin = res.maxmin;
                CurrHeatThickR = res.r;
                CurrKp = res.kp;
                IsError = false;
            }
            else
            {
                IsError = true;
                CurrMaxMin = -1;
                CurrHeatThickR = -1;
                CurrKp = -1;
            }
        }

        /// <summary>
        /// This clears only the local copy; the service keeps its map until Apply.
        /// </summary>
        private void DelMap()
        {
            BoltMap.Clear();
        }

        /// <summary>
        /// Rejects a malformed local map with a warning. Otherwise it recomputes, and the map takes
        /// effect only if IsUsedMap is true.
        /// </summary>
        void TestMap()
        {
            if (!checkValid_map())
            {
                Window_WarningTip.Show("异常", "分区表格式出错");
                return;
            }
            UpdateD();
        }

        /// <summary>
        /// Checks that the local map and the service map have the same length and identical
        /// NewNo/OldNo pairs in the same order.
        /// </summary>
        bool IsMapSame()
        {
            int cnt = 0;
            if (blowingService.Map != null)
                cnt = blowingService.Map.Count();

            if (BoltMap.Count() != cnt)
                return false;

            for (int i = 0; i < cnt; i++)
            {
                var item = BoltMap[i];
                var item1 = blowingService.Map[i];

                if (item.NewNo != item1.NewNo)
                    return false;
                if (item.OldNo != item1.OldNo)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Every NewNo and OldNo must lie between 1 and BoltCnt. Each column, read as a ring that
        /// wraps from the last entry back to the first, may contain at most one step where a value
        /// is not below its successor. So OldNo 5, 10, 2 is accepted (only 10 then 2 descends),
        /// while 5, 3, 8, 1 is rejected (5 then 3 and 8 then 1 both descend). An empty map passes.
        /// A single entry compares with itself and uses up its one allowed descent, so it passes
        /// too.
        /// </summary>
        bool checkValid_map()
        {
            bool bres = false;
            bool bOldOk = false;
            bool bNewOk = false;
            for (int i = 0; i < BoltMap.Count(); i++)
            {
                if (BoltMap[i].NewNo < 1 || BoltMap[i].NewNo > this.feedback.BoltCnt)
                {
                    bres = true;
                    break;
                }
                if (BoltMap[i].OldNo < 1 || BoltMap[i].OldNo > this.feedback.BoltCnt)
                {
                    bres = true;
                    break;
                }
                int nextTh = i + 1;
                if (nextTh >= BoltMap.Count())
                    nextTh = 0;
                if (BoltMap[i].OldNo >= BoltMap[nextTh].OldNo)
                {
                    if (bOldOk)
                    {
                        bres = true;
                        break;
                    }
                    bOldOk = true;
                }
                if (BoltMap[i].NewNo >= BoltMap[nextTh].NewNo)
                {
                    if (bNewOk)
                    {
                        bres = true;
                        break;
                    }
                    bNewOk = true;
                }
            }
            return bres == false;
        }

        /// <summary>
        /// The curve must be non-null, have an odd length, be symmetric around its centre, and not
        /// decrease from the first element to the centre. For example, [1, 3, 5, 3, 1] passes,
        /// while [1, 3, 5, 4, 1] fails the symmetry check. Because next never exceeds the centre
        /// index, indexing stays in range, and a length-1 curve passes.
        /// </summary>
        bool CheckValid_HeatEffectCurve()
        {
            var heatCurve = this.HeatEffectCurve;
            if (heatCurve == null)
                return false;

            int cnt = heatCurve.Count();
            if (cnt == 0)
            {
                return false;
            }

            if (cnt % 2 != 1)
                return false;

            for (int i = 0; i < (heatCurve.Count()) / 2; i++)
            {
                int low = i;
                int top = heatCurve.Count() - 1 - low;
                if (heatCurve[low] != heatCurve[top])
                {
                    return false;
                }

                int next = low + 1;
                if (heatCurve[low] > heatCurve[next])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Applying is refused while the view is reversed and when authorization fails. The map,
        /// IsUsedMap and OrgBoltNo go to blowingService before its Apply. The heat effect curve is
        /// written only if it passes validation, but heatBuf.Apply is called either way. Finally Kp
        /// goes to heatCell.
        /// </summary>
        void Apply()
        {
            if (IsReversed)
            {
                Window_WarningTip.Show("应用失败", "当前图是反向，需要先去调换旋转架的正反向信号线", TimeSpan.FromSeconds(2));
                return;
            }

            if (!WdPassword.Authorize("AirRing"))
                return;

            blowingService.IsUsedMap = this.IsUsedMap;
            blowingService.Map = this.BoltMap.ToArray();
            blowingService.OrgBoltNo = this.OrgBoltNo;
            blowingService.Apply();

            if (CheckValid_HeatEffectCurve())
            {
                heatBuf.HeatEffectCurve = HeatEffectCurve;
            }
            heatBuf.Apply();


            heatCell.Kp = Kp;
            heatCell.Apply();

            Window_Tip.Show("通知", "应用成功", TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// The inputs are captured as snapshots inside the task, then each of the BoltCnt starting
        /// bolts is tried in turn, starting from the current one and wrapping from BoltCnt to 1. A
        /// strict greater-than means the first bolt reaching the highest r wins ties. AutoMsg
        /// reports progress as a whole percentage.
        /// </summary>
        async void Auto()
        {
            if (!IsValid())
                return;
            this.IsSkipUpdateD = true;
            AutoMsg = "0%";

            double rAngle_min = 300;
            double rAngle_max = 358;

            var total_cal_cnt = feedback.BoltCnt + (int)(rAngle_max - rAngle_min + 1);
            int cal_cnt = 0;
            await Task.Factory.StartNew(() =>
            {
                int boltCnt = feedback.BoltCnt;
                double currMaxR = -1;
                int orgBoltNo = OrgBoltNo;
                int maxR_OrgBoltNo = orgBoltNo;
                var boltmap = IsUsedMap ? BoltMap.ToArray() : null;
                bool isReversed = IsReversed;                
                var heatEffectCurve = HeatEffectCurve == null ? null : HeatEffectCurve.Select(d => (double)d);
                for (int i = 0; i < boltCnt; i++)
                {
                    var res = CalDiff(orgBoltNo, isReversed, boltmap, heatEffectCurve);
                    if (res.r > currMaxR)
                    {
                        currMaxR = res.r;
                        maxR_OrgBoltNo = orgBoltNo;
                    }
                    orgBoltNo++;
                    if (orgBoltNo > boltCnt)
                        orgBoltNo = 1;

                    AutoMsg = ((1.0 * ++cal_cnt) / total_cal_cnt).ToString("P0");
                }

                // Because IsSkipUpdateD is still true, setting the winning bolt here does not
                // trigger a recompute from inside the task.
                this.OrgBoltNo = maxR_OrgBoltNo;
            });

            // This recomputes once for the chosen bolt, then adopts that result's fitted slope as
            // Kp. The Kp change is skipped by the handler because the flag is cleared only
            // afterwards.
            UpdateD();
            Kp = CurrKp;

            this.IsSkipUpdateD = false;
            AutoMsg = "100%";
        }




        /// <summary>
        /// Right and Left step OrgBoltNo around the ring of 1 to BoltCnt, wrapping at both ends.
        /// Each change recomputes through the property-changed handler.
        /// </summary>
        void Right()
        {
            if (OrgBoltNo < feedback.BoltCnt)
                OrgBoltNo++;
            else
                OrgBoltNo = 1;
        }

        void Left()
        {
            if (OrgBoltNo > 1)
                OrgBoltNo--;
            else
                OrgBoltNo = feedback.BoltCnt;
        }

        /// <summary>
        /// Kp moves in steps of 0.1. Expanding stops once Kp reaches 10, and collapsing stops once
        /// Kp is no longer above 0.2.
        /// </summary>
        void KpExpand()
        {
            if (Kp < 10)
                Kp = Kp + 0.1;
        }

        private void KpCollapse()
        {
            if (Kp > 0.2)
                Kp = Kp - 0.1;
        }

        /// <summary>
        /// The three arrays each hold BoltCnt values in bolt order. maxmin is the range of the
        /// centred heat differences.
        /// </summary>
        class CallDiffResult
        {
            public double[] thkPercentDiffs;
            public double[] heatDiffs;
            public double[] heatEffects;

            public double maxmin;
            public double r;
            public double kp;
        }

        /// <summary>
        /// CallerMemberName supplies the calling setter's property name, so setters can call this
        /// without arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            var handler = this.PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }
    }


}
