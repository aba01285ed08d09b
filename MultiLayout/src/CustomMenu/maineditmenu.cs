/*
 * Menu entry that opens the main layout editing page. The constructor keeps the container and the
 * layout manager, and builds its image brush from an embedded resource. OnClick creates a
 * PgMainEdit, initializes it with the manager and navigates to it through the manager's static
 * navigation service.
 */
using MultiLayout.MainEdit;
using MultiLayout.UiModule;
using System.Windows.Media;
using Unity;

namespace MultiLayout.CustomMenu
{
    public class MainEditMenu : IMenu
    {
        IUnityContainer container;
        LanrotecLayoutManager manager;

        public string Title => "界面布局";

        public Brush Brush { get; set; }

        public MainEditMenu(IUnityContainer container, LanrotecLayoutManager manager)
        {
            this.container = container;
            this.manager = manager;

            var brush = new ImageBrush();
            brush.ImageSource = new ImageSourceConverter().ConvertFromString("pack://application:,,,/MultiLayout;component/Images/buildingblock.jpg") as ImageSource;
            // UniformToFill scales the image, keeping its aspect ratio, until it covers the whole
            // area, and crops whatever overflows.
            brush.Stretch = Stretch.UniformToFill;
            Brush = brush;
        }

        public void OnClick()
        {
            var page = new PgMainEdit();
            page.Init(manager);
            LanrotecLayoutManager.NavigationService.Navigate(page);
        }
    }
}
