/*
 * Page code-behind. Unity's injection method passes the init-parameter service to the view model
 * and binds the model as DataContext; the back button goes to the previous page in the navigation
 * history.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Base.IService;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// 初始化参数
    /// </summary>
    public partial class PgInitParam : Page
    {
        PgInitParamVm viewModel = new PgInitParamVm();

        public PgInitParam()
        {
            InitializeComponent();
        }

        [InjectionMethod]
        public void Init(IInitParamService initParamService)
        {
            viewModel.Init(initParamService);
            DataContext = viewModel;
        }

        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
