/*
 * Profile menu control. Unity's injection call to Init stores the container, and the button
 * handler creates a new profile page, injects its dependencies through that container, and then
 * navigates to it.
 */
using Unity;
using System.Windows;
using System.Windows.Controls;
using MultiLayout;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public partial class MenuProfile : UserControl
    {
        private IUnityContainer container;
        public MenuProfile()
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
            var page = new PgProfileBlowing();
            container.BuildUp(page);
            LanrotecLayoutManager.NavigationService.Navigate(page);

        }
    }
}
