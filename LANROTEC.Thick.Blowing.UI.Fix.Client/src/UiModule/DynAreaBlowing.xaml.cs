/*
 * Code-behind for a compact control that binds to the blowing detect service and opens the full
 * blowing page on click.
 */
using LANROTEC.Thick.Blowing.IService;
using MultiLayout;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Unity;
using PropertyChanged;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    /// <summary>
    /// DynAreaBlowing.xaml 的交互逻辑
    /// </summary>
    public partial class DynAreaBlowing : UserControl
    {
        private IUnityContainer container;
        public DynAreaBlowing()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity calls this after construction. It passes in the container and the detect service,
        /// and the service becomes the DataContext for the XAML bindings.
        /// </summary>
        [InjectionMethod]
        public void Init(IUnityContainer container,IBlowingDetectService blowingDetectService)
        {
            this.container = container;
            this.DataContext = blowingDetectService;
        }
        private void Border_Blowing_Click(object sender, RoutedEventArgs e)
        {
            // The page is resolved on every click, so the container builds it with its
            // dependencies.
            var pgBlowing = container.Resolve<PgBlowing>();
            LanrotecLayoutManager.NavigationService.Navigate(pgBlowing);
        }
    }
}
