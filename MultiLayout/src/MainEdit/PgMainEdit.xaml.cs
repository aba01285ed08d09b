/*
 * Menu page for editing the main layout that hands one shared layout manager to a gauge-editing
 * page and a configuration dialog, and opens a file-loading dialog without it. Init must run
 * before the gauge or setting buttons are used, or they pass a null manager on.
 */
using LANROTEC.ControlLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MultiLayout.MainEdit
{
    /// <summary>
    /// PgMainEdit.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PgMainEdit : Page
    {
        private LanrotecLayoutManager manager;
        public PgMainEdit()
        {
            InitializeComponent();
        }
        public void Init(LanrotecLayoutManager manager)
        {
            this.manager = manager;
        }

        private void btnGageClick(object sender, RoutedEventArgs e)
        {
            PgMainEditGage page = new PgMainEditGage();
            page.Init(manager);
            // Navigation goes through the static NavigationService on the manager type, not this
            // page's own.
            LanrotecLayoutManager.NavigationService.Navigate(page);
        } 
        private void btnSettingClick(object sender, RoutedEventArgs e)
        {
            WdMainConfig page = new WdMainConfig();
            page.Init(manager);
            // ShowDialog blocks until the dialog closes.
            page.Owner= COMMON.GetWindow(this);
            page.ShowDialog();
        }
        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            LanrotecLayoutManager.NavigationService.GoBack();
        }
        private void btnFileClick(object sender, RoutedEventArgs e)
        {
            // Unlike the other two, this dialog receives no manager.
            WdLoadFile page = new WdLoadFile();
            page.Owner = COMMON.GetWindow(this);
            page.ShowDialog();
        }


    }
}
