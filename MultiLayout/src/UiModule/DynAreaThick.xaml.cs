/*
 * Code-behind for a WPF user control; its constructor only loads the content defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MultiLayout.UiModule
{
    /// <summary>
    /// DynAreaThick.xaml 的交互逻辑
    /// </summary>
    public partial class DynAreaThick : UserControl
    {
        public DynAreaThick()
        {
            InitializeComponent();
        }
    }
}
