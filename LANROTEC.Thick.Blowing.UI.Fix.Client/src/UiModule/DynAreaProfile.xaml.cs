/*
 * Profile dynamic-area control. Unity calls Init after construction, which keeps the container and
 * binds the profile border to the profile service's parameters. The button then creates a profile
 * page, has the container inject it, and navigates to it.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Base;
using LANROTEC.Thick.Blowing.Common;
using LANROTEC.Thick.Blowing.IService;
using MultiLayout;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public partial class DynAreaProfile : UserControl
    {
        private IUnityContainer container;
        private IBlowingFixProfileService profileService;

        public DynAreaProfile()
        {
            InitializeComponent();
        }

        [InjectionMethod]
        public void Init(IUnityContainer container, IBlowingFixProfileService profileService)
        {
            this.container = container;
            this.profileService = profileService;
            // Only Border_Profile and its children resolve bindings against the parameters; other
            // elements keep whatever DataContext they already have.
            this.Border_Profile.DataContext = this.profileService.Param;
        }
        private void button_profile_click(object sender, RoutedEventArgs e)
        {
            var page = new PgProfileBlowing();
            // BuildUp runs injection on an instance made with new, so Init must already have
            // stored the container before any click.
            container.BuildUp(page);
            LanrotecLayoutManager.NavigationService.Navigate(page);

        }

    }
}
