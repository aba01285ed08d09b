/*
 * Window for layout-wide settings, bound to the manager's layout. One button saves the layout and
 * closes. The other records the main window's current position, size and state into the layout and
 * saves it.
 */
using LANROTEC.ControlLibrary;
using System.Windows;

namespace MultiLayout.MainEdit
{
    /// <summary>
    /// WdMainConfig.xaml 的交互逻辑
    /// </summary>
    public partial class WdMainConfig : WindowBigClose
    {
        LanrotecLayoutManager manager;
        public WdMainConfig()
        {
            InitializeComponent();
        }
        public void Init(LanrotecLayoutManager manager)
        {
            this.manager = manager;
            this.DataContext = this.manager.layout;
        }
        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            manager.layout.Save();
            this.Close();
        }
        private void button_marksize_Click(object sender, RoutedEventArgs e)
        {
            var layout = manager.layout;
            var mainWindow = Application.Current.MainWindow;
            // Left, Top, Width and Height are doubles cast to int, so fractions are dropped; for
            // example, a Left of 100.7 is stored as 100.
            layout.Rect = new System.Drawing.Rectangle(
                (int)mainWindow.Left,
                (int)mainWindow.Top,
                (int)mainWindow.Width,
                (int)mainWindow.Height);
            layout.WindowState = mainWindow.WindowState;
            layout.Save();
            MyMessageBox.Show("保存位置尺寸成功!");
        }
    }
}
