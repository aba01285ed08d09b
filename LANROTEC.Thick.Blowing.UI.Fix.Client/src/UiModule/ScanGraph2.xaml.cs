/*
 * Scan graph control. Init, called by Unity with an id, looks up the graph's saved settings by
 * that id; when none exist, it creates and saves a default entry. It then builds a ScanGraph2Vm
 * over those settings and the injected services and sets it as DataContext. After a password
 * check, the info button opens a modal configuration window that is given the same settings
 * object.
 */
using Unity;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Blowing.IService;
using MultiLayout;
using LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule;
using LANROTEC.ControlLibrary;
using Misc;
using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Configurations;
using GalaSoft.MvvmLight;
using LANROTEC.Thick.Blowing.Common;
using GalaSoft.MvvmLight.Messaging;
using LANROTEC.Thick.Base.UI;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public partial class ScanGraph2 : UserControl
    {
        private ScanGraph2Vm viewModel;
        private ScanGraphItemParam graphparam;

        public ScanGraph2()
        {
            InitializeComponent();
        }

        [InjectionMethod]
        public void Init(int id,IUnityContainer container, IBulkDbService bulkDbService, IBlowingService blowingService, ParamDictionary paramDictionary, IBlowingFixProfileService blowingProfileService)
        {
            // Find returns the first item whose ID matches, or null when none does.
            this.graphparam = ScanGraphParams.Current.Items.Find(p => p.ID == id );
            if(this.graphparam == null)
            {
                this.graphparam = new ScanGraphItemParam() { UiModule = "scangraph2", ID = id };
                // Adding the default to the shared list means another Init with the same id finds
                // this entry instead of creating a second one.
                ScanGraphParams.Current.Items.Add(this.graphparam);
                ScanGraphParams.Current.Save();
            }
            this.viewModel = new ScanGraph2Vm();
            this.viewModel.Init(this.graphparam, bulkDbService, blowingService, paramDictionary, blowingProfileService.Param);
            DataContext = viewModel;
        }

        private void Button_info_click(object sender, RoutedEventArgs e)
        {
            if (!WdPassword.Authorize("GraphConfig")) return;
            WdScanGraphConfig scanGraphConfig = new WdScanGraphConfig();
            scanGraphConfig.Init(this.graphparam);
            // Setting Owner ties the dialog to the window that holds this control; ShowDialog
            // blocks until the dialog closes.
            scanGraphConfig.Owner = COMMON.GetWindow(this);
            scanGraphConfig.ShowDialog();
        }
    }

}
