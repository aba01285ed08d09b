/*
 * Builds this user control's view model when Unity calls Init through injection. Init finds the
 * ScanGraphParams entry with the given id, or creates one, and then builds a ScanGraphVm from that
 * entry and the injected services. That view model becomes the DataContext. The info button opens
 * a configuration dialog on the same entry.
 */
using Misc;
using System.Windows.Controls;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    /// <summary>
    /// ScanGraph.xaml 的交互逻辑
    /// </summary>
    public partial class ScanGraph : UserControl
    {
        public ScanGraph()
        {
            InitializeComponent();
        }

        ScanGraphVm viewModel = null;
        ScanGraphItemParam graphparam = null;
        [InjectionMethod]
        public void Init(int id, IUnityContainer container, IService.IBulkDbService bulkDbService, IService.IBlowingService blowingService, ParamDictionary paramDictionary, IService.IBlowingFixProfileService blowingProfileService)
        {
            graphparam = ScanGraphParams.Current.Items.Find((p) => p.ID == id);
            // A missing entry is added and saved right away, so a later Init with this id finds
            // it.
            if (graphparam == null)
            {
                graphparam = new ScanGraphItemParam { ID = id };
                ScanGraphParams.Current.Items.Add(graphparam);
                ScanGraphParams.Current.Save();
            }
            this.viewModel = new ScanGraphVm();
            this.viewModel.Init(graphparam, bulkDbService, blowingService, paramDictionary, blowingProfileService.Param);
            this.DataContext = viewModel;
        }

        private void Button_info_click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The dialog opens only when authorization for "GraphConfig" passes, and it edits the
            // same graphparam object the view model was given.
            if (!LANROTEC.Thick.Base.UI.WdPassword.Authorize("GraphConfig")) return;
            WdScanGraphConfig window = new WdScanGraphConfig();
            window.Init(graphparam);
            window.Owner = LANROTEC.ControlLibrary.COMMON.GetWindow(this);
            window.ShowDialog();
        }
    }
}
