/*
 * Page code-behind. The injection method gives the fix and detect services to the view model and
 * only then sets it as DataContext, so bindings see an initialized model; Back goes to the
 * previous page.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Blowing.IService;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// 膜长校正
    /// </summary>
    public partial class PgBlowingExt : Page
    {
        PgBlowingExtVm viewModel = new PgBlowingExtVm();

        public PgBlowingExt()
        {
            InitializeComponent();
        }

        [InjectionMethod]
        public void Init(IBlowingFixService blowingFixService, IBlowingDetectService blowingDetectService)
        {
            viewModel.Init(blowingFixService, blowingDetectService);
            DataContext = viewModel;
        }

        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
