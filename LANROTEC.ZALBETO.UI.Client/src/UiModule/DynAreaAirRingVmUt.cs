/*
 * Has the same bindable shape as DynAreaAirRingVm, but BestKp and Kp are int and
 * IsShowBestOrgBoltNo is publicly settable and starts false. The empty constructor assigns
 * nothing, so every value keeps its default until set from outside, and no services, timer or
 * update logic are attached.
 */
using System;
using System.ComponentModel;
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

namespace LANROTEC.ZALBETO.UI.Client.UiModule
{
    public class DynAreaAirRingVmUt : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        public int BestOrgBoltNo { get; set; }
        public int OrgBoltNo { get; set; }
        public bool IsONoDiff { get; set; }

        public int BestKp { get; set; }
        /// <summary>
        /// 当前工况
        /// </summary>
        public int Kp { get; set; }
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
        public bool IsShowBestOrgBoltNo { get; set; }
        /// <summary>
        /// True when either difference flag is set, read on each get.
        /// </summary>
        public bool IsShowBest
        {
            get { return IsKpDiff || IsONoDiff; }
        }



        /// <summary>
        /// Get-only and never assigned, so it stays null.
        /// </summary>
        public RelayCommand OpenRecordCmd { get; }
        public DynAreaAirRingVmUt()
        {
        }
    }
}
