/*
 * Confirmation dialog whose OK and Cancel buttons set DialogResult to true or false and close it,
 * so the caller learns the choice from the result.
 */
using LANROTEC.ControlLibrary;
using System.Windows;
using System.Windows.Controls;

namespace LANROTEC.ZALBETO.UI.Client
{
    /// <summary>
    /// WdSaveMessage.xaml 的交互逻辑
    /// </summary>
    public partial class WdSaveMessage : WindowBigClose
    {
        public WdSaveMessage()
        {
            InitializeComponent();
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }
    }
}
