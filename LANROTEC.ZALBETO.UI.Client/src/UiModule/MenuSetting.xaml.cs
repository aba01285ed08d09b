/*
 * Code-behind for a menu button: Unity injects the container through Init, and a click builds a
 * new PgMenu, lets the container inject its dependencies, and navigates to it through
 * LanrotecLayoutManager.NavigationService.
 */
using LANROTEC.ZALBETO.UI.Client.UiModule;
using MultiLayout;
using Unity;
using System.Windows;

namespace LANROTEC.ZALBETO.UI.Client.UiModule
{
    /// <summary>
    /// MenuSetting.xaml 的交互逻辑
    /// </summary>
    public partial class MenuSetting 
    {
        public MenuSetting()
        {
            InitializeComponent();
        }

        IUnityContainer container;
        [InjectionMethod]
        public void Init(IUnityContainer container)
        {
            this.container = container;
        }

        private void btnMenuClick(object sender, RoutedEventArgs e)
        {
            var page = new PgMenu();
            // Relies on Init having stored the container before the first click.
            container.BuildUp(page);
            LanrotecLayoutManager.NavigationService.Navigate(page);
         }

        public void Init(int id)
        {

        }


    }
}
