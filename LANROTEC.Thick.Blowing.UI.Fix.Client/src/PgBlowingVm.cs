/*
 * Backs the blowing alignment page by mirroring settings of a blowing-detect service and a
 * blowing-fix service into its own properties, keeping the clock hour of bolt 1 and the reset bolt
 * number in step, and loading the sign list on request. Init must run once before any command,
 * since it stores both services, binds them and subscribes the handler that links No1InClock to
 * OrgBoltNo. Apply validates the inputs, then writes every value back to both services and tells
 * each to apply.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Base.UI;
using LANROTEC.Thick.Blowing.IService;
using FObjBase;
using GalaSoft.MvvmLight.Command;
using Misc;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using LANROTEC.Thick.Base;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// 对齐调整界面的Viewmodel
    /// </summary>
    class PgBlowingVm : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// RAngle through Is3D are bound to same-named members of the detect service in Init and
        /// copied back to it in Apply.
        /// </summary>
        public double RAngle { get; set; }
        public TimeSpan DefaultRPeriod { get; set; }
        public bool IsSign0Double { get; set; }
        public bool IsSign1Double { get; set; }
        public BlowingSignType SignType { get; set; }
        public TimeSpan LimitSignTime { get; set; }
        public double FilmLength { get; set; }
        public double RollPerimeter { get; set; }
        public bool IsSignFilter { get; set; }
        public bool IsLackSignMode { get; set; }
        public bool Is3D { get; set; }
        /// <summary>
        /// ChannelCnt, BPC, OrgBoltNo, IsProbeRight and IsUsedMap are bound to the fix service the
        /// same way.
        /// </summary>
        public int ChannelCnt { get; set; }
        public int BPC { get; set; }
        /// <summary>
        /// Total bolt count used by both clock conversions; 50 channels with BPC 2 give 100.
        /// </summary>
        public int NBolts => this.ChannelCnt * this.BPC;
        public int OrgBoltNo { get; set; }
        public bool IsProbeRight { get; set; } = true;
        /// <summary>
        /// Clock hour (1 to 12) of bolt 1; Init recomputes it from OrgBoltNo, so the default 3
        /// holds only until then.
        /// </summary>
        public int No1InClock { get; set; } = 3;
        public bool IsUsedMap { get; set; }
        public bool IsBufListLoading { get; set; }

        public RelayCommand ApplyCmd { get; }
        public RelayCommand DownloadCmd { get; }
        public ObservableCollection<BoltMapCell> BoltMap { get; } = new ObservableCollection<BoltMapCell>();
        public ObservableCollection<SignData> SignList { get; } = new ObservableCollection<SignData>();

        public IBlowingFixService renZiJiaService { get; private set; }
        public IBlowingDetectService bDetect { get; private set; }
        /// <summary>
        /// Set while one clock conversion runs, so the change it causes does not start the opposite
        /// conversion and loop.
        /// </summary>
        bool isSkipUpdate = false;

        public PgBlowingVm()
        {
            this.ApplyCmd = new RelayCommand(this.Apply);
            this.DownloadCmd = new RelayCommand(this.Download);
        }

        public void Init(IBlowingFixService blowingFixService, IBlowingDetectService blowingDetectService)
        {
            this.renZiJiaService = blowingFixService;
            this.bDetect = blowingDetectService;

            #region 双向绑定两个服务

            BindingOperations.SetBinding(bDetect, nameof(this.RAngle), this, nameof(this.RAngle));
            BindingOperations.SetBinding(bDetect, nameof(this.DefaultRPeriod), this, nameof(this.DefaultRPeriod));
            BindingOperations.SetBinding(bDetect, nameof(this.IsSign0Double), this, nameof(this.IsSign0Double));
            BindingOperations.SetBinding(bDetect, nameof(this.IsSign1Double), this, nameof(this.IsSign1Double));
            BindingOperations.SetBinding(bDetect, nameof(this.SignType), this, nameof(this.SignType));
            BindingOperations.SetBinding(bDetect, nameof(this.LimitSignTime), this, nameof(this.LimitSignTime));
            BindingOperations.SetBinding(bDetect, nameof(this.FilmLength), this, nameof(this.FilmLength));
            BindingOperations.SetBinding(bDetect, nameof(this.RollPerimeter), this, nameof(this.RollPerimeter));
            BindingOperations.SetBinding(bDetect, nameof(this.IsSignFilter), this, nameof(this.IsSignFilter));
            BindingOperations.SetBinding(bDetect, nameof(this.IsLackSignMode), this, nameof(this.IsLackSignMode));
            BindingOperations.SetBinding(bDetect, nameof(this.Is3D), this, nameof(this.Is3D));

            BindingOperations.SetBinding(renZiJiaService, nameof(this.IsProbeRight), this, nameof(this.IsProbeRight));
            BindingOperations.SetBinding(renZiJiaService, nameof(this.ChannelCnt), this, nameof(this.ChannelCnt));
            BindingOperations.SetBinding(renZiJiaService, nameof(this.BPC), this, nameof(this.BPC));
            BindingOperations.SetBinding(renZiJiaService, nameof(this.OrgBoltNo), this, nameof(this.OrgBoltNo));
            BindingOperations.SetBinding(renZiJiaService, nameof(this.IsUsedMap), this, nameof(this.IsUsedMap));
            // Map has no mirror property; this callback rebuilds BoltMap from it and leaves
            // BoltMap empty when Map is null.
            BindingOperations.SetBinding(renZiJiaService, nameof(renZiJiaService.Map), () =>
            {
                this.BoltMap.Clear();
                if (renZiJiaService.Map != null)
                {
                    foreach (var v in renZiJiaService.Map)
                    {
                        this.BoltMap.Add(v);
                    }
                }
            });
            #endregion

            // Runs before the handler is subscribed, so the initial No1InClock is derived from the
            // bound OrgBoltNo without feeding back into updateOrgBoltNo.
            this.updateNo1InClock();

            this.PropertyChanged += PgBlowingVm_PropertyChanged;
        }

        /// <summary>
        /// Changing No1InClock or IsProbeRight recomputes OrgBoltNo, and changing OrgBoltNo
        /// recomputes No1InClock; a notification raised from inside a conversion is ignored through
        /// the flag.
        /// </summary>
        private void PgBlowingVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.No1InClock)||e.PropertyName== nameof(this.IsProbeRight))
            {
                if (this.isSkipUpdate) return;
                this.isSkipUpdate = true;
                this.updateOrgBoltNo();
                this.isSkipUpdate = false;
            }else if(e.PropertyName == nameof(this.OrgBoltNo))
            {
                if (this.isSkipUpdate) return;
                this.isSkipUpdate = true;
                this.updateNo1InClock();
                this.isSkipUpdate = false;
            }
        }
        /// <summary>
        /// Bolt 1 sits at 3 o'clock with the probe on the right and at 9 o'clock otherwise, and
        /// each bolt adds 12/NBolts hours; with 100 bolts, OrgBoltNo 26 gives 3 + 12*25/100 = 6 on
        /// the right and 12 on the left.
        /// </summary>
        void updateNo1InClock()
        {
            // This local holds a bolt number while this.NBolts is the total; a bolt number outside
            // 1..NBolts falls back to 1.
            double NBolts = this.OrgBoltNo;
            if (NBolts < 1 || NBolts > this.NBolts) NBolts = 1;

            int t1r;
            if (this.IsProbeRight)
            {
                t1r = (int)Math.Round(3 + 12 * (NBolts - 1) / this.NBolts);
            }
            else
            {
                t1r = (int)Math.Round(9 + 12 * (NBolts - 1) / this.NBolts);
            }

            // Wraps into 1..12; with 100 bolts and OrgBoltNo 100 on the right, 3 + 11.88 rounds to
            // 15 and becomes 3.
            if (t1r > 12) t1r -= 12;
            else if (t1r < 1) t1r += 12;

            this.No1InClock = t1r;
        }
        /// <summary>
        /// Inverse of updateNo1InClock: the hour is shifted so 3 o'clock becomes 0, the left-side
        /// probe adds 6 more, and the result is scaled by NBolts/12; with 100 bolts, hour 6 gives
        /// 100*3/12 + 1 = 26 on the right and 100*9/12 + 1 = 76 on the left.
        /// </summary>
        void updateOrgBoltNo()
        {
            double t1r = this.No1InClock;
            // An hour outside 1..12 is treated as 3, which maps to bolt 1 on the right side.
            if (t1r < 1 || t1r > 12) t1r = 3;
            t1r -= 3;
            if (t1r < 0) t1r += 12;

            int NBolts;
            if (this.IsProbeRight)
            {
                NBolts = (int)Math.Round(this.NBolts * t1r / 12) + 1;
            }
            else
            {
                NBolts = (int)Math.Round(this.NBolts * (t1r + 6) / 12) + 1;
            }

            // Wraps into 1..NBolts; hour 12 on the left gives 100*15/12 + 1 = 126, which becomes
            // 26.
            if (NBolts > this.NBolts) NBolts -= this.NBolts;
            else if (NBolts < 1) NBolts += this.NBolts;

            this.OrgBoltNo = NBolts;
        }
        /// <summary>
        /// The callback lists the returned records in reverse, so the last one returned appears
        /// first in SignList; a null datas leaves the list empty.
        /// </summary>
        void Download()
        {
            this.IsBufListLoading = true;
            this.bDetect.GetSignList(new AsyncCBHandler((asyncState, retData) =>
            {
                var g = retData as GetSignListReponse;
                this.IsBufListLoading = false;
                this.SignList.Clear();
                if (g.datas != null)
                {
                    for (int i = 0; i < g.datas.Count(); i++)
                    {
                        int index = g.datas.Count() - 1 - i;
                        this.SignList.Add(g.datas[index]);
                    }
                }
            }), null);
        }
        /// <summary>
        /// Nothing is sent unless the password prompt authorizes and every input passes; the detect
        /// settings are applied before the fix settings.
        /// </summary>
        void Apply()
        {
            if (!WdPassword.Authorize("Blowing")) return;
            string message;
            bool valid = this.CheckValid(out message);
            if (!valid)
            {
                Window_WarningTip.Show("参数出错", message + "异常");
                return;
            }

            this.bDetect.RAngle = this.RAngle;
            this.bDetect.DefaultRPeriod = this.DefaultRPeriod;
            this.bDetect.IsSign0Double = this.IsSign0Double;
            this.bDetect.IsSign1Double = this.IsSign1Double;
            this.bDetect.SignType = this.SignType;
            this.bDetect.LimitSignTime = this.LimitSignTime;
            this.bDetect.FilmLength = this.FilmLength;
            this.bDetect.RollPerimeter = this.RollPerimeter;
            this.bDetect.IsSignFilter = this.IsSignFilter;
            this.bDetect.IsLackSignMode = this.IsLackSignMode;
            this.bDetect.Is3D = this.Is3D;
            this.bDetect.Apply();

            this.renZiJiaService.ChannelCnt = this.ChannelCnt;
            this.renZiJiaService.BPC = this.BPC;
            this.renZiJiaService.OrgBoltNo = this.OrgBoltNo;
            this.renZiJiaService.IsUsedMap = this.IsUsedMap;
            this.renZiJiaService.IsProbeRight = this.IsProbeRight;
            this.renZiJiaService.Apply();
            Window_Tip.Show("应用成功", null, TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// 检查前端界面输入的参数是否正确，如果错误，则会message赋值为相应的错误信息
        /// </summary>
        bool CheckValid(out string message)
        {
            // Checks stop at the first failure, so message names only the first out-of-range
            // field; RAngle must lie in 100..360 and DefaultRPeriod in 3..25 minutes.
            if (this.RAngle < 100 || this.RAngle > 360)
            {
                message = "旋转总角度";
                return false;
            }
            if (this.DefaultRPeriod.TotalMinutes < 3 || this.DefaultRPeriod.TotalMinutes > 25)
            {
                message = "旋转时间";
                return false;
            }
            if (this.RollPerimeter < 100 || this.RollPerimeter > 1000)
            {
                message = "辊周长";
                return false;
            }
            if (this.FilmLength < 0 || this.FilmLength > 100)
            {
                message = "膜距离";
                return false;
            }
            // LimitSignTime has only an upper limit of 30 seconds.
            if (this.LimitSignTime.TotalSeconds > 30)
            {
                message = "撞信号总时间";
                return false;
            }

            if (this.ChannelCnt < 20 || this.ChannelCnt > 160)
            {
                message = "加热通道数";
                return false;
            }

            if (this.BPC < 1 || this.BPC > 4)
            {
                message = "分区数/加热通道数";
                return false;
            }

            // The range matches NBolts; 50 channels with BPC 2 allow 1..100.
            if (this.OrgBoltNo < 1 || this.OrgBoltNo > this.ChannelCnt * this.BPC)
            {
                message = "复位区号";
                return false;
            }

            message = "成功";
            return true;
        }
    }
}
