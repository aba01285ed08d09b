/*
 * Page code-behind for the AD board. The injected service reaches the view model through Init, the
 * model then becomes the DataContext, and the back button returns along the navigation history.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Base.IService;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// AD板
    /// </summary>
    public partial class PgLanrotecAd : Page
    {
        PgLanrotecAdVm viewModel = new PgLanrotecAdVm();

        public PgLanrotecAd()
        {
            InitializeComponent();
        }

        [InjectionMethod]
        public void Init(ILanrotecADService lanrotecAdService)
        {
            viewModel.Init(lanrotecAdService);
            DataContext = viewModel;
        }

        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
