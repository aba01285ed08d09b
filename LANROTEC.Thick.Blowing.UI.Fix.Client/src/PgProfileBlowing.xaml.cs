/*
 * Page code-behind for products. Init passes the profile service and the listBox_profile control
 * to the view model and then sets the model as DataContext; Back returns to the previous page.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Blowing.IService;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// 产品: 列表, 读取, 应用, 删除
    /// </summary>
    public partial class PgProfileBlowing : Page
    {
        PgProfileBlowingVm viewModel = new PgProfileBlowingVm();

        public PgProfileBlowing()
        {
            InitializeComponent();
        }

        [InjectionMethod]
        public void Init(IBlowingFixProfileService profileService)
        {
            viewModel.Init(profileService, listBox_profile);
            DataContext = viewModel;
        }

        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
