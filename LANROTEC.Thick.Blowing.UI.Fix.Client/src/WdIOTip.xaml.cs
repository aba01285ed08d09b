/*
 * Window based on WindowBigClose; its code only loads the XAML.
 */
using LANROTEC.ControlLibrary;
using System.Windows;
using System.Windows.Controls;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// WdIOTip.xaml 的交互逻辑
    /// </summary>
    public partial class WdIOTip : WindowBigClose
    {
        public WdIOTip()
        {
            InitializeComponent();
        }
    }
}
