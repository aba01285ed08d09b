/*
 * Menu page that opens the settings pages. Each button resolves its page from the injected
 * container and navigates to it, and resolving through the container is what runs that page's
 * injection method and supplies its services.
 */
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// 测厚仪的设置菜单
    /// </summary>
    public partial class PgMenu : Page
    {
        IUnityContainer container;

        public PgMenu()
        {
            InitializeComponent();
        }

        [InjectionMethod]
        public void Init(IUnityContainer container)
        {
            // Init must have run before any button is clicked, since Open uses this container.
            this.container = container;
        }

        void Open<T>() where T : Page
        {
            NavigationService.Navigate(container.Resolve<T>());
        }

        private void button_blowing_Click(object sender, RoutedEventArgs e) { Open<PgBlowing>(); }
        private void button_blowingExt_Click(object sender, RoutedEventArgs e) { Open<PgBlowingExt>(); }
        private void button_profile_Click(object sender, RoutedEventArgs e) { Open<PgProfileBlowing>(); }
        private void button_scanWarning_Click(object sender, RoutedEventArgs e) { Open<PgScanWarning>(); }
        private void button_initParam_Click(object sender, RoutedEventArgs e) { Open<PgInitParam>(); }
        private void button_lanrotecAd_Click(object sender, RoutedEventArgs e) { Open<PgLanrotecAd>(); }

        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
