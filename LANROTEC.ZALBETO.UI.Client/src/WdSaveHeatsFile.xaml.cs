/*
 * Asks for a file name. The caller sets FileName before showing the dialog, the load handler puts
 * it into the text box, and Save copies the edited text back and sets DialogResult to true.
 */
using LANROTEC.ControlLibrary;
using System.Windows;
using System.Windows.Controls;

namespace LANROTEC.ZALBETO.UI.Client
{
    /// <summary>
    /// WdSaveHeatsFile.xaml 的交互逻辑
    /// </summary>
    public partial class WdSaveHeatsFile : WindowBigClose
    {
        public string FileName;
        public WdSaveHeatsFile()
        {
            InitializeComponent();
        }

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            FileName = textbox_productname.Text;
        }

        private void WindowBigClose_Loaded(object sender, RoutedEventArgs e)
        {
            textbox_productname.Text = FileName;
        }
    }
}
