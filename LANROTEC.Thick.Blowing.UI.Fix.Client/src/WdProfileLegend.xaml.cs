/*
 * Window with no logic of its own. PgProfileBlowingVm.Legend sets its DataContext to the profile
 * parameters.
 */
using LANROTEC.Thick.Blowing.Common;
using LANROTEC.ControlLibrary;
using System.Windows;
using System.Windows.Controls;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// WdProfileLegend.xaml 的交互逻辑
    /// </summary>
    public partial class WdProfileLegend : WindowBigClose
    {
        public WdProfileLegend()
        {
            InitializeComponent();
        }
    }
}
