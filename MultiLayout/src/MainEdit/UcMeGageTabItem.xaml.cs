/*
 * Content of one gage tab in the editor, with buttons that open the menu, dynamic-area and graph
 * editing pages for that tab. Init must run first, because each handler passes the stored tab and
 * manager to the new page's Init. The page is then shown through the static
 * LanrotecLayoutManager.NavigationService.
 */
namespace MultiLayout.MainEdit {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// UcMeGageTabItem.xaml 的交互逻辑
    /// </summary>
    public partial class UcMeGageTabItem : UserControl {
        GageTabItem gageTabItem;
        LanrotecLayoutManager manager;

        public UcMeGageTabItem() {
            InitializeComponent();
        }

        public void Init(GageTabItem gageTabItem, LanrotecLayoutManager manager) {
            this.gageTabItem = gageTabItem;
            this.manager = manager;
        }

        #region 按钮响应函数
        private void btnMenuClick(object sender, RoutedEventArgs e) {
            var page = new PgMeMenu();
            page.Init(gageTabItem, manager);
            LanrotecLayoutManager.NavigationService.Navigate(page);
        }

        private void btnDynareaClick(object sender, RoutedEventArgs e) {
            var page = new PgMainEditDynArea();
            page.Init(gageTabItem, manager);
            LanrotecLayoutManager.NavigationService.Navigate(page);
        }

        private void btnGraphClick(object sender, RoutedEventArgs e) {
            var page = new PgMainEditGraph();
            page.Init(gageTabItem, manager);
            LanrotecLayoutManager.NavigationService.Navigate(page);
        }
        #endregion
    }
}
