/*
 * Code-behind for a settings page. Unity calls Init after construction; Init hands both blowing
 * services to the view model before making it the DataContext, and the back button returns to the
 * previous page.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Blowing.IService;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// 人字架
    /// </summary>
    public partial class PgBlowing : Page
    {
        PgBlowingVm viewModel = new PgBlowingVm();

        public PgBlowing()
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
