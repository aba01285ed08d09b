/*
 * Hosts a trend graph identified by an integer id. Its parameters are looked up in the shared
 * TrendGraphParam2s store and created and saved there when missing. It hands them to a new
 * TrendGraphVm2 that becomes the data context, and it opens a password-gated modal configuration
 * window on the same parameter and view model.
 */
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Base.UI;
using LANROTEC.ControlLibrary;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    /// <summary>
    /// TrendGraph2.xaml 的交互逻辑
    /// </summary>
    public partial class TrendGraph2 : UserControl
    {
        private TrendGraphVm2 viewModel;
        private TrendGraphItemParam2 graphparam;

        public TrendGraph2()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Unity calls this injection method while building the control, so the view model and data
        /// context exist only after that build-up.
        /// </summary>
        [InjectionMethod()]
        public void Init(int id, IBulkDbService bulkDb, IBlowingFixProfileService profileService)
        {
            graphparam = TrendGraphParam2s.Current.Items.Find(p => p.ID == id);
            // An unknown id gets a default entry that is saved at once, so the next lookup for
            // that id finds it.
            if (graphparam == null)
            {
                graphparam = new TrendGraphItemParam2 { ID = id };
                TrendGraphParam2s.Current.Items.Add(graphparam);
                TrendGraphParam2s.Current.Save();
            }
            viewModel = new TrendGraphVm2();
            viewModel.Init(graphparam, bulkDb, profileService.Param);
            DataContext = viewModel;
        }

        private void Button_info_click(object sender, RoutedEventArgs e)
        {
            // Returns silently when the "GraphConfig" authorization fails, so no configuration
            // window opens.
            if (!WdPassword.Authorize("GraphConfig")) return;
            var wd = new TrendGraphConfig2();
            wd.Init(graphparam, viewModel);
            wd.Owner = COMMON.GetWindow(this);
            wd.ShowDialog();
        }
    }

}
