/*
 * Menu page that lists the layout manager's menu buttons. Unity calls Init because of
 * InjectionMethod when it builds the page, and Init binds Menus as the item source.
 */
using System.Windows;
using System.Windows.Controls;
using MultiLayout.UiModule;
using Unity;

namespace MultiLayout
{
    /// <summary>
    /// 菜单页: 布局管理的菜单按钮
    /// </summary>
    public partial class PgMenu : Page
    {
        public PgMenu()
        {
            InitializeComponent();
        }

        [InjectionMethod]
        public void Init(LanrotecLayoutManager manager)
        {
            itemsControl_menu.ItemsSource = manager.Menus;
        }

        /// <summary>
        /// The clicked button's Tag is expected to hold its IMenu; OnClick runs that menu's action.
        /// </summary>
        private void button_menu_Click(object sender, RoutedEventArgs e)
        {
            ((sender as Button).Tag as IMenu).OnClick();
        }

        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            LanrotecLayoutManager.NavigationService.GoBack();
        }
    }
}
