/*
 * Page code-behind for scan warnings. The injected service goes to the view model in Init, the
 * model then becomes the DataContext, and Back leaves through the navigation history.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Blowing.IService;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// 扫描报警
    /// </summary>
    public partial class PgScanWarning : Page
    {
        PgScanWarningVm viewModel = new PgScanWarningVm();

        public PgScanWarning()
        {
            InitializeComponent();
        }

        [InjectionMethod]
        public void Init(IScanWarningService scanWarningService)
        {
            viewModel.Init(scanWarningService);
            DataContext = viewModel;
        }

        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
