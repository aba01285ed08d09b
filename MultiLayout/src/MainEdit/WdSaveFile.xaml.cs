/*
 * Name dialog that shows FileName as its initial text when loaded and, on save, returns true with
 * the typed text in FileName.
 */
using LANROTEC.ControlLibrary;
using System.Windows;
using System.Windows.Controls;

namespace MultiLayout.MainEdit
{
    /// <summary>
    /// WdSaveFile.xaml 的交互逻辑
    /// </summary>
    public partial class WdSaveFile : WindowBigClose
    {
        public string FileName;
        public WdSaveFile()
        {
            InitializeComponent();
        }

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            // The caller reads FileName only after ShowDialog returns true.
            this.DialogResult = true;
            FileName = textbox_productname.Text;
        }

        private void WindowBigClose_Loaded(object sender, RoutedEventArgs e)
        {
            textbox_productname.Text = FileName;
        }
    }
}
