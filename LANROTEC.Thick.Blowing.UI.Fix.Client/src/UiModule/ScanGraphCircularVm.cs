/*
 * Drives a PolarChart from scan frames fetched out of IBulkDbService. Init binds the chart's
 * settings to the profile, graph and blowing-service objects, gives the chart this object's Values
 * collection and asks for a first frame. After that, a new latest scan id, a reconnection or a
 * change to the configured Mix or Number calls UpdateId. Each request goes through
 * Update4IdChanged, and its callback replaces scanData and profile, refills Values and recomputes
 * time, id and thickness statistics. Changes to those statistics raise this object's own
 * PropertyChanged, which re-formats the percentage texts.
 */
using LANROTEC.Thick.Blowing.Common;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.Server.Model;
using FObjBase;
using Misc;
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public class ScanGraphCircularVm : INotifyPropertyChanged
    {
        #region ctor
        public ScanGraphCircularVm()
        {
        }

        /// <summary>
        /// Key passed, together with this object, to PollModule.Current.Poll_JustOnce for the text
        /// update.
        /// </summary>
        private const int MARKNO_TEXTUP = 1;

        /// <summary>
        /// These fields are filled by Init, and every update path reads graphparam and bulkDb, so
        /// Init must run first. scanData and profile hold the last frame a reply carried.
        /// </summary>
        private ScanGraphCircularParam graphparam = null;
        private IBulkDbService bulkDb = null;
        private Lc_ScanData scanData = null;
        private Db_Profile profile = null;
        private IBlowingService blowingService = null;

        private BlowingFixProfileParam profileParam = null;
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="graphparam">数据源配置</param>
        /// <param name="bulkDb">数据源</param>
        /// <param name="profileParam">去头尾配置(整卷)</param>
        /// <param name="graph">目标显示</param>
        public void Init(ScanGraphCircularParam graphparam, IBulkDbService bulkDb, IBlowingService blowingService, BlowingFixProfileParam profileParam, PolarChart graph)
        {
            this.graphparam = graphparam;
            this.bulkDb = bulkDb;
            this.blowingService = blowingService;
            this.profileParam = profileParam;
            // Tolerance, range, bolt count, original bolt number and probe side follow their
            // source objects through WPF bindings, so later changes there reach the chart without
            // passing through this class.
            graph.SetBinding(PolarChart.TolerancePercentProperty, new Binding(nameof(profileParam.TolerancePercent)) { Source = profileParam });
            graph.SetBinding(PolarChart.YRangePercentProperty, new Binding(nameof(graphparam.YRangePercent)) { Source = graphparam });
            graph.SetBinding(PolarChart.BoltCntProperty, new Binding(nameof(blowingService.NBolts)) { Source = blowingService });
            graph.SetBinding(PolarChart.OrgBoltNoProperty, new Binding(nameof(blowingService.OrgBoltNo)) { Source = blowingService });
            graph.SetBinding(PolarChart.MPIsRightProperty, new Binding(nameof(blowingService.IsProbeRight)) { Source = blowingService });
            // The chart holds this very collection, so the Clear and Add calls in
            // Update4IdChanged2 are what it draws.
            graph.Values = this.Values;
            Misc.BindingOperations.SetBinding(graphparam, nameof(graphparam.Mix), this, nameof(this.Mix));
            // Setting -1 marks no frame as shown. The request below is then sent unless
            // LastScanDataId is also -1 while Number is zero or below and Mix matches.
            this.Id = -1;
            
            UpdateId();
            // Handlers are attached after the first request. The Mix binding and the Id reset
            // above raise PropertyChanged before this object's own handler exists.
            bulkDb.PropertyChanged += this.BulkDb_PropertyChanged;
            graphparam.PropertyChanged += this.Graphparam_PropertyChanged;
            this.PropertyChanged += this.ScanGraphCircularVm_PropertyChanged;
        }

        private void ScanGraphCircularVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // UpdateAverage sets Average, Max, Min and Sigma2 one after another, so one frame can
            // raise this up to four times. Each time, the text update is handed to PollModule
            // rather than run inline.
            if (propertyname_updateMaxMinText.Contains(e.PropertyName))
                this.UpdateMaxMinText();
        }

        /// <summary>
        /// Names whose change re-formats the texts. Using nameof keeps the list in step if a
        /// property is renamed.
        /// </summary>
        static string[] propertyname_updateMaxMinText = new[] { nameof(Average), nameof(Max), nameof(Min), nameof(Sigma2) };

        private void Graphparam_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(graphparam.Mix))
            {
                // this.Mix already follows graphparam.Mix through the binding, so the shown frame
                // is marked stale to get past the early return in Update4IdChanged.
                this.Id = -1;
                this.UpdateId();
            }
            else if (e.PropertyName == nameof(graphparam.Number))
            {
                // A changed Number always refetches, because the early return in Update4IdChanged
                // only applies while Number is zero or below.
                UpdateId();
            }
        }

        private void BulkDb_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new latest scan always leads to a request. With a positive Number, that request
            // asks for the same fixed frame again.
            if (e.PropertyName == nameof(bulkDb.LastScanDataId))
            {
                UpdateId();
            }
            else if (e.PropertyName == nameof(FObjServiceClient.IsConnected))
            {
                // bulkDb must be an FObjServiceClient for this cast. A frame is requested again
                // only when the connection comes up, not when it drops.
                if ((this.bulkDb as FObjServiceClient).IsConnected)
                {
                    UpdateId();
                }
            }
        }
        #endregion

        #region [Methods]
        private void UpdateId()
        {
            Update4IdChanged();
        }

        private void UpdateMaxMinText()
        {
            // Example: with Average 100, Max 103.2, Min 97.5 and Sigma2 1.46, the texts become
            // "+3.2%", "-2.5%" and "1.5%".
            PollModule.Current.Poll_JustOnce(() =>
            {
                if (Average > 0)
                {
                    MaxText = $"+{(Max - Average) / Average * 100:F1}%";
                    MinText = $"-{(Average - Min) / Average * 100:F1}%";
                    Sigma2Text = $"{Sigma2 / Average * 100:F1}%";
                }
                else
                {
                    // An Average of zero, below zero or NaN (NaN > 0 is false) shows raw values
                    // with one decimal. A frame with no valid thickness therefore shows the
                    // culture's NaN symbol in all three texts.
                    MaxText = $"{Max:F1}";
                    MinText = $"{Min:F1}";
                    Sigma2Text = $"{Sigma2:F1}";
                }
            }, this, MARKNO_TEXTUP);

        }
        private void UpdateAverage()
        {
            // With no frame held, only Time, Id and OrgBoltNo are reset. IsBackw, RPeriod and the
            // four statistics keep what they held.
            if (scanData == null)
            {
                this.Time = DateTime.MinValue;
                this.Id = -1;
                this.OrgBoltNo = -100;
            }
            else
            {
                this.Time = scanData.Time;
                Id = scanData.ID;
                OrgBoltNo = scanData.OrgBoltNo;
                IsBackw = scanData.IsBackw;
                RPeriod = scanData.RPeriod;
                var g = scanData.Thicks;
                // NaN entries are dropped before every statistic. For {100, NaN, 104}, Average is
                // 102, Max 104 and Min 100.
                var gn = g.Where((v) => !double.IsNaN(v));
                if (gn.Count() > 0)
                {
                    Average = gn.Average();
                    Max = gn.Max();
                    Min = gn.Min();
                    Sigma2 = gn.Sigma() * 2;
                }
                else
                {
                    // An empty or all-NaN list sets all four statistics to NaN. NaN never equals
                    // NaN, so each of these assignments raises PropertyChanged even when the value
                    // was NaN already.
                    Average = Double.NaN;
                    Max = Double.NaN;
                    Min = Double.NaN;
                    Sigma2 = Double.NaN;
                }

            }
        }
        /// <summary>
        /// Skips the request only when Number is zero or below, the latest scan id already equals
        /// Id and Mix equals graphparam.Mix. A positive Number always fetches.
        /// </summary>
        private void Update4IdChanged()
        {
            ///已经在前端了,除非编号变化
            if (graphparam.Number <= 0 && bulkDb.LastScanDataId == this.Id && Mix == graphparam.Mix)
            {
                return;
            }
            // Id changes only when a reply is processed in UpdateAverage. Events that arrive
            // before a reply therefore each send another request.
            bulkDb.GetFrame(new Pack_GetFrameRequest { Id = graphparam.Number,  Mix = graphparam.Mix }, (AsyncContext, retData) =>
            {
                Pack_GetFrameReponse result = retData as Pack_GetFrameReponse;
                // A reply without scanData keeps the previous scanData and profile, and
                // Update4IdChanged2 still runs, so the old frame is drawn again.
                if (result.scanData != null)
                {
                    scanData = result.scanData;
                    profile = result.profile;
                }
                Update4IdChanged2();
            }, this);
        }

        private void Update4IdChanged2()
        {
            // The chart sees one clear followed by one add per thickness. NaN entries are included
            // here, although the statistics skip them.
            Values.Clear();
            UpdateAverage();
            if (scanData != null && scanData.Thicks != null)
            {
                foreach (var v in scanData.Thicks)
                    Values.Add(v);
            }
        }

        #endregion

        #region [Properties]

        /// <summary>
        /// Get-only, so the instance handed to the chart in Init is never replaced.
        /// </summary>
        private ObservableCollection<double> Values { get; } = new ObservableCollection<double>();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Average = Double.NaN;
        /// <summary>
        /// Mean of the valid thicknesses of the shown frame, and NaN until a frame with at least
        /// one valid value arrives.
        /// </summary>
        public double Average
        {
            get { return _Average; }
            private set
            {
                if (_Average != value)
                {
                    _Average = value;
                    this.NotifyPropertyChanged(nameof(this.Average));
                }
            }
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Sigma2 = Double.NaN;
        /// <summary>
        /// Twice the value that the Sigma() extension returns for the non-NaN thicknesses.
        /// </summary>
        public double Sigma2
        {
            get { return _Sigma2; }
            private set
            {
                if (_Sigma2 != value)
                {
                    _Sigma2 = value;
                    this.NotifyPropertyChanged(nameof(this.Sigma2));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Max = Double.NaN;
        public double Max
        {
            get { return _Max; }
            private set
            {
                if (_Max != value)
                {
                    _Max = value;
                    this.NotifyPropertyChanged(nameof(this.Max));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Min = Double.NaN;
        public double Min
        {
            get { return _Min; }
            private set
            {
                if (_Min != value)
                {
                    _Min = value;
                    this.NotifyPropertyChanged(nameof(this.Min));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Sigma2Text;
        /// <summary>
        /// Sigma2 as a percentage of Average, set only in UpdateMaxMinText. For example, 1.5 over
        /// 100 gives "1.5%".
        /// </summary>
        public string Sigma2Text
        {
            get { return _Sigma2Text; }
            private set
            {
                if (!String.Equals(_Sigma2Text, value, StringComparison.Ordinal))
                {
                    _Sigma2Text = value;
                    this.NotifyPropertyChanged(nameof(this.Sigma2Text));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _MaxText;
        public string MaxText
        {
            get { return _MaxText; }
            private set
            {
                if (!String.Equals(_MaxText, value, StringComparison.Ordinal))
                {
                    _MaxText = value;
                    this.NotifyPropertyChanged(nameof(this.MaxText));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _MinText;
        public string MinText
        {
            get { return _MinText; }
            private set
            {
                if (!String.Equals(_MinText, value, StringComparison.Ordinal))
                {
                    _MinText = value;
                    this.NotifyPropertyChanged(nameof(this.MinText));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _Mix =2;
        /// <summary>
        /// Defaults to 2 and then follows graphparam.Mix through the binding made in Init.
        /// Update4IdChanged compares the two to decide whether to fetch.
        /// </summary>
        public int Mix
        {
            get { return _Mix; }
            private set
            {
                if (_Mix != value)
                {
                    _Mix = value;
                    this.NotifyPropertyChanged(nameof(this.Mix));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime _Time;
        /// <summary>
        /// Time of the shown frame, or DateTime.MinValue when no frame is held.
        /// </summary>
        public DateTime Time
        {
            get { return _Time; }
            private set
            {
                if (!DateTime.Equals(_Time, value))
                {
                    _Time = value;
                    this.NotifyPropertyChanged(nameof(this.Time));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _IsBackw;
        public bool IsBackw
        {
            get { return _IsBackw; }
            private set
            {
                if (_IsBackw != value)
                {
                    _IsBackw = value;
                    this.NotifyPropertyChanged(nameof(this.IsBackw));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan _RPeriod;
        public TimeSpan RPeriod
        {
            get { return _RPeriod; }
            private set
            {
                if (!TimeSpan.Equals(_RPeriod, value))
                {
                    _RPeriod = value;
                    this.NotifyPropertyChanged(nameof(this.RPeriod));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _Id = 1231221;
        /// <summary>
        /// Scan ID of the shown frame, or -1 when none is held. Init replaces the initial 1231221
        /// with -1 before any request.
        /// </summary>
        public long Id
        {
            get { return _Id; }
            private set
            {
                if (_Id != value)
                {
                    _Id = value;
                    this.NotifyPropertyChanged(nameof(this.Id));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _OrgBoltNo = -100;
        /// <summary>
        /// -100 when no frame is held, otherwise the frame's value. The chart's OrgBoltNo binding
        /// comes from blowingService, not from this property.
        /// </summary>
        public int OrgBoltNo
        {
            get { return _OrgBoltNo; }
            private set
            {
                if (_OrgBoltNo != value)
                {
                    _OrgBoltNo = value;
                    this.NotifyPropertyChanged(nameof(this.OrgBoltNo));
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// 属性变化事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This also reaches the handler Init attaches to this object, which is how statistic
        /// changes get to UpdateMaxMinText.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
