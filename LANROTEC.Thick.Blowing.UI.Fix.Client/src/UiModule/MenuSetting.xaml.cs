/*
 * Settings menu control that keeps the container passed to Init. On a button click it creates a
 * menu page and injects it with BuildUp, so the page's injection methods run before navigation
 * shows it.
 */
using Unity;
using System.Windows;
using System.Windows.Controls;
using MultiLayout;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public partial class MenuSetting : UserControl
    {
        private IUnityContainer container;
        public MenuSetting()
        {
            InitializeComponent();
        }

        [InjectionMethod]
        public void Init(IUnityContainer container)
        {
            this.container = container;
        }

        private void btnProfileClick(object sender, RoutedEventArgs e)
        {
            var page = new PgMenu();
            container.BuildUp(page);
            LanrotecLayoutManager.NavigationService.Navigate(page);
        }
    }
}
