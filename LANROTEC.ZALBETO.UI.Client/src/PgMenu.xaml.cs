/*
 * Menu page that opens the setup and heat analysis pages. Unity supplies a container through Init,
 * and each button resolves its target page from it and navigates there.
 */
using MultiLayout;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Unity;

namespace LANROTEC.ZALBETO.UI.Client
{
    /// <summary>
    /// Interaction logic for PgMenu.xaml
    /// </summary>
    public partial class PgMenu : Page
    {
        public PgMenu()
        {
            InitializeComponent();
        }

        IUnityContainer container;

        /// <summary>
        /// Unity calls this after construction when the page is resolved from the container, and
        /// the button handlers below need the stored container.
        /// </summary>
        [InjectionMethod]
        public void Init(IUnityContainer container)
        {
            this.container = container;
        }

        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            PgSetup tmpPage = container.Resolve<PgSetup>();
            LanrotecLayoutManager.NavigationService.Navigate(tmpPage);
        }

        private void button_heatlist_Click(object sender, RoutedEventArgs e)
        {
            PgHeatAnalyse page = container.Resolve<PgHeatAnalyse>();
            LanrotecLayoutManager.NavigationService.Navigate(page);
        }

        private void button_version_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            // Goes back through the frame hosting this page, not the layout manager's service used
            // for forward navigation.
            NavigationService.GoBack();
        }
    }
}
