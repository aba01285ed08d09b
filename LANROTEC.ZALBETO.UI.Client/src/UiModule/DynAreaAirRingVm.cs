/*
 * View model for the air-ring dynamic area. It mirrors the current bolt number, ratio, last change
 * time and Kp from four injected services, and takes a best bolt number and best Kp from the heat
 * buffer service to compare against them. Init must run before use: it stores the services, links
 * the properties, seeds every derived value and starts the timer. Heat buffer notifications
 * refresh the best values and the message, and this object's own notifications recompute the
 * difference flags. A 4-second timer alternates IsShowBestOrgBoltNo, and OpenRecordCmd opens the
 * heat analysis page.
 */
using System;
using System.ComponentModel;
using System.Text;
using LANROTEC.ZALBETO.Common;
using GalaSoft.MvvmLight.Command;
using LiveCharts;
using LiveCharts.Wpf;
using Misc;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.ZALBETO.IService;
using LANROTEC.Thick.Blowing.Common;
using Unity;
using MultiLayout;
using System.Windows.Threading;
using System.Windows;
using LANROTEC.Thick.Base.UI;
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.ZALBETO.UI.Client.UiModule
{
    public class DynAreaAirRingVm : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        public int BestOrgBoltNo { get; set; }
        public int OrgBoltNo { get; set; }
        public bool IsONoDiff { get; set; }

        public double BestKp { get; set; }
        /// <summary>
        /// 当前工况
        /// </summary>
        public double Kp { get; set; }
        public bool IsKpDiff { get; set; }
        /// <summary>
        /// 比率
        /// </summary>
        public double CurrR { get; set; }
        public DateTime LastChangedTime { get; set; }
        public string Msg { get; set; }


        /// <summary>
        /// 轮询切换
        /// </summary>
        public bool IsShowBestOrgBoltNo { get; private set; } = true;
        /// <summary>
        /// True when either the bolt number or Kp is far enough from its best value; it is computed
        /// from the two flags on each get.
        /// </summary>
        public bool IsShowBest
        {
            get { return IsKpDiff || IsONoDiff; }
        }



        public RelayCommand OpenRecordCmd { get; }
        public DynAreaAirRingVm()
        {
            OpenRecordCmd = new RelayCommand(OpenRecord);
        }
        IHeatBufService heatBufService;
        IUnityContainer container;
        IFeedbackHeatService feedbackHeatService;
        IHeatCellService heatCellService;
        IBlowingService blowingService;
        DispatcherTimer timer;
        [InjectionMethod]
        public void Init(IUnityContainer container, IFeedbackHeatService feedbackHeatService, IHeatBufService heatBufService, IHeatCellService heatCellService, IBlowingService blowingService)
        {
            this.heatBufService = heatBufService;
            this.container = container;
            this.feedbackHeatService = feedbackHeatService;
            this.heatCellService = heatCellService;
            this.blowingService = blowingService;
            // Each call links a service property to the same-named property here, so the current
            // values are in place before the Update calls below read them.
            Misc.BindingOperations.SetBinding(blowingService, "OrgBoltNo", this, "OrgBoltNo");
            Misc.BindingOperations.SetBinding(heatBufService, "CurrR", this, "CurrR");
            Misc.BindingOperations.SetBinding(feedbackHeatService, "LastChangedTime", this, "LastChangedTime");
            Misc.BindingOperations.SetBinding(heatCellService, "Kp", this, "Kp");
            // Each best value is set before its difference flag, because UpdateIsONoDiff and
            // UpdateIsKpDiff read BestOrgBoltNo and BestKp.
            UpdateBestOrgBoltNo();
            UpdateIsONoDiff();
            UpdateBestKp();
            UpdateIsKpDiff();
            UpdateMsg();
            heatBufService.PropertyChanged += HeatBufService_PropertyChanged;
            // Listening to its own notifications lets a change to a current or best value
            // recompute the dependent flag, as routed in DynAreaAirRingVm_PropertyChanged.
            PropertyChanged += DynAreaAirRingVm_PropertyChanged;
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(4);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Starting from true, the flag is false after 4 s, true after 8 s, and so on.
            IsShowBestOrgBoltNo = !IsShowBestOrgBoltNo;
        }

        private void DynAreaAirRingVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(BestOrgBoltNo):
                    UpdateIsONoDiff();
                    break;
                // The current bolt number is also the fallback best value, so the best value is
                // refreshed before the flag.
                case nameof(OrgBoltNo):
                    UpdateBestOrgBoltNo();
                    UpdateIsONoDiff();
                    break;
                case nameof(BestKp):
                    UpdateIsKpDiff();
                    break;
                case nameof(Kp):
                    UpdateBestKp();
                    UpdateIsKpDiff();
                    break;
                default:
                    break;
            }
        }

        private void HeatBufService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IHeatBufService.Stability):
                    UpdateMsg();
                    break;
                case nameof(IHeatBufService.MaxR):
                    UpdateBestOrgBoltNo();
                    UpdateBestKp();
                    break;
                case nameof(IHeatBufService.BestOrgBoltNo):
                    UpdateBestOrgBoltNo();
                    break;
                case nameof(IHeatBufService.BestKp):
                    UpdateBestKp();
                    break;
                default:
                    break;
            }
        }

        private void UpdateBestOrgBoltNo()
        {
            // A positive MaxR means the buffer holds a best record. Otherwise the current bolt
            // number serves as its own best, which keeps IsONoDiff false.
            if (heatBufService.MaxR > 0)
            {
                BestOrgBoltNo = heatBufService.BestOrgBoltNo;
            }
            else
            {
                BestOrgBoltNo = OrgBoltNo;
            }
        }
        private void UpdateIsONoDiff()
        {
            // Flags a gap of more than two. Best 10 with current 13 gives 3 and sets true, while
            // current 12 gives 2 and sets false.
            if (Math.Abs(BestOrgBoltNo - OrgBoltNo) > 2)
            {
                IsONoDiff = true;
            }
            else
            {
                IsONoDiff = false;
            }
        }

        private void UpdateBestKp()
        {

            if (heatBufService.MaxR > 0)
            {
                BestKp = (double)heatBufService.BestKp;
            }
            else
            {
                BestKp = (double)Kp;
            }
        }



        private void UpdateIsKpDiff()
        {
            // 3 over 2 gives 1.5, which is not flagged, while 1.3 over 2 gives 0.65, which is.
            // With BestKp 0, a positive Kp gives infinity and is flagged. A Kp of 0 gives NaN,
            // which fails both comparisons and clears the flag.
            var kd = Kp / (double)BestKp;
            if (kd > 1.5 || kd < 0.7)
            {
                IsKpDiff = true;
            }
            else
            {
                IsKpDiff = false;
            }
        }

        private void UpdateMsg()
        {
            var stableConverter = new StableConverter();
            // StableConverter turns the heat buffer's Stability into display text, with null
            // parameter and culture.
            var str = (string)stableConverter.Convert(heatBufService.Stability, typeof(STABILITY), null, null);
            Msg = str;
        }


        private void OpenRecord()
        {
            // Clearing both flags also makes IsShowBest false until a flag is recomputed.
            IsKpDiff = false;
            IsONoDiff = false;
            var p = container.Resolve<PgHeatAnalyse>();
            // The two ids are passed only when a best record exists; otherwise the page opens
            // without them.
            if (heatBufService.MaxR > 0)
            {
                p.SetNumber(heatBufService.MaxR_Id0, heatBufService.MaxR_Id1);
            }
            LanrotecLayoutManager.NavigationService.Navigate(p);
        }


    }
}
