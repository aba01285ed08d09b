/*
 * Setup page whose Unity injection method builds a PgSetupVm from the container and three heat
 * services and makes it the data context for the XAML bindings. The back button returns through
 * the hosting frame's history.
 */
using MultiLayout;
using System.Windows;
using System.Windows.Controls;
using Unity;
using LANROTEC.ZALBETO.IService;
using LANROTEC.ZALBETO;


namespace LANROTEC.ZALBETO.UI.Client
{
    /// <summary>
    /// Interaction logic for PgSetup.xaml
    /// </summary>
    public partial class PgSetup : Page
    {
        public PgSetup()
        {
            InitializeComponent();
        }

        #region initialization
        private PgSetupVm viewModel;

        [InjectionMethod]
        public void Init(IUnityContainer container, IFeedbackHeatService feedback, IHeatBufService heatBuf, IHeatCellService heatCell)
        {
            viewModel = new PgSetupVm();
            viewModel.Init(container, feedback, heatBuf, heatCell);
            // Assigned only after the view model's Init has run, so the bindings first see an
            // initialised view model.
            DataContext = viewModel;
        }

        #endregion

        #region Event
        private void button_apply_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
        #endregion
    }
}
