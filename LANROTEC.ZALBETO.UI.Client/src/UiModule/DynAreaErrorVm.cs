/*
 * Shows the current air-ring warning as one line of text. When the warning service is a
 * disconnected client, a fixed message is shown. Otherwise, while the warning record list is not
 * empty, Error holds one record's description, and a 3-second timer steps backwards through the
 * list, wrapping from the first record to the last. A change to the list jumps to the last record,
 * and a change in connection state re-evaluates the display. Init must run first because
 * updateError uses the timer it creates.
 */
using LANROTEC.OBJComponents.Common;
using GalaSoft.MvvmLight.Command;
using Misc;
using MultiLayout;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace LANROTEC.ZALBETO.UI.Client.UiModule
{
    public class DynAreaErrorVm : INotifyPropertyChanged
    {
        private const int MARKNO_UPDATEERROR = 1;
        public bool IsError { get; set; }
        public string Error { get; set; }
        public RelayCommand OpenWarningCmd { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        public DynAreaErrorVm()
        {
            OpenWarningCmd = new RelayCommand(OpenWarning);
        }
        [Unity.InjectionMethod]
        public void Init(Unity.IUnityContainer container, [Unity.Dependency("airRingWarningReasonWindow")] LANROTEC.Thick.Base.UI.WarningReasonWindow warningReasonWindow, [Unity.Dependency("airRingWarningService")] LANROTEC.OBJComponents.IService.IWarningService warningService)
        {
            this.container = container;
            this.warningReasonWindow = warningReasonWindow;
            this.warningService = warningService;

            timer_error = new System.Windows.Threading.DispatcherTimer();
            timer_error.Interval = TimeSpan.FromSeconds(3);
            timer_error.Tick += (s, e) =>
            {
                // Below zero the index is set to Count, one past the end, which updateError clamps
                // to Count - 1. With 3 records, index 0 becomes 3 and record 2 is shown.
                reason_list_index--;
                if (reason_list_index < 0) reason_list_index = warningReasonWindow.Record.Count();
                updateError();
            };
            warningReasonWindow.Record.CollectionChanged += Record_CollectionChanged;
            warningService.PropertyChanged += WarningService_PropertyChanged;
            updateError();
        }

        private void WarningService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(FObjBase.FObjServiceClient.IsConnected))
            {
                updateError();
            }
        }

        private int reason_list_index = -1;
        private LANROTEC.Thick.Base.UI.WarningReasonWindow warningReasonWindow;
        private LANROTEC.OBJComponents.IService.IWarningService warningService;

        private void Record_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The jump to the last record is queued through PollModule's Poll_JustOnce under this
            // object and MARKNO_UPDATEERROR, not run inside the collection event.
            FObjBase.PollModule.Current.Poll_JustOnce(() =>
            {
                reason_list_index = warningReasonWindow.Record.Count() - 1;
                updateError();
            }, this, MARKNO_UPDATEERROR);
        }

        private void updateError()
        {
            // A disconnected client overrides any records: a fixed message is shown and cycling
            // stops. Services that are not an FObjServiceClient skip this check.
            if (warningService is FObjBase.FObjServiceClient)
            {
                var client = warningService as FObjBase.FObjServiceClient;
                if (client.IsConnected == false)
                {
                    Error = "风环服务器连接断开";
                    IsError = true;
                    reason_list_index = -1;
                    timer_error.Stop();
                    return;
                }
            }
            if (warningReasonWindow.Record.Count == 0)
            {
                IsError = false;
                Error = "";
                reason_list_index = -1;
                timer_error.Stop();
            }
            else
            {
                // Clamps an index left out of range after records were removed or by the timer's
                // wrap, so the indexer stays within the list.
                if (reason_list_index >= warningReasonWindow.Record.Count) reason_list_index = warningReasonWindow.Record.Count - 1;
                else if (reason_list_index < 0) reason_list_index = 0;
                Error = warningReasonWindow.Record[reason_list_index].Description;
                IsError = true;
                timer_error.Start();
            }
        }
        private DispatcherTimer timer_error;
        Unity.IUnityContainer container;
        void OpenWarning()
        {
            // Each call builds a new page and gives it the same container, service and record
            // window.
            LANROTEC.Thick.Base.UI.PgErrorTable2 pgErrorTable2 = new LANROTEC.Thick.Base.UI.PgErrorTable2();
            pgErrorTable2.Init(container, warningService, warningReasonWindow);
            LanrotecLayoutManager.NavigationService.Navigate(pgErrorTable2);
        }
    }
}
