/*
 * View model for the scan-warning settings page. Init stores the service and links its Enable,
 * IsAutoTarget and AlarmCnt_Tolerance to this object's properties of the same names. Apply asks
 * for the "ScanWarning" password, writes the three values back to the service and then calls the
 * service's Apply. Init must come before Apply.
 */
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.UI.Fix.Client;
using LANROTEC.Thick.Base.UI;
using GalaSoft.MvvmLight.Command;
using Misc;
using PropertyChanged;
using System;
using System.ComponentModel;
using LANROTEC.ControlLibrary;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    public class PgScanWarningVm : INotifyPropertyChanged
    {
        private IScanWarningService scanWarningService;
        public PgScanWarningVm()
        {
            ApplyCmd = new RelayCommand(Apply);
        }

        public void Init(IScanWarningService scanWarningService)
        {
            this.scanWarningService = scanWarningService;
            BindingOperations.SetBinding(scanWarningService, nameof(scanWarningService.Enable), this, nameof(Enable));
            BindingOperations.SetBinding(scanWarningService, nameof(scanWarningService.IsAutoTarget), this, nameof(IsAutoTarget));
            BindingOperations.SetBinding(scanWarningService, nameof(scanWarningService.AlarmCnt_Tolerance), this, nameof(AlarmCnt_Tolerance));
        }

        public bool Enable { get; set; }
        public bool IsAutoTarget { get; set; }
        public int AlarmCnt_Tolerance { get; set; }

        public RelayCommand ApplyCmd { get; }
        private void Apply()
        {
            // Without authorization, Apply returns before any value is written.
            if (!WdPassword.Authorize("ScanWarning")) return;
            this.scanWarningService.Enable = this.Enable;
            this.scanWarningService.IsAutoTarget = this.IsAutoTarget;
            this.scanWarningService.AlarmCnt_Tolerance = this.AlarmCnt_Tolerance;
            // Runs after the three assignments, so the service applies the new values.
            this.scanWarningService.Apply();
            Window_Tip.Show("应用成功", null, TimeSpan.FromSeconds(2));


        }

        // Tip: 去除编译警告
#pragma warning disable CS0067
        public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore CS0067

    }
}
