/*
 * Dialog that edits a scan graph's parameter object directly through data binding. The previous
 * and next buttons step its Number, and OK saves the shared ScanGraphParams store. Init must be
 * called first because the handlers use the stored parameter object.
 */
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.ControlLibrary;
using System.Windows;
using System.Windows.Controls;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    /// <summary>
    /// WdScanGraphConfig.xaml 的交互逻辑
    /// </summary>
    public partial class WdScanGraphConfig : WindowBigClose
    {
        ScanGraphItemParam graphparam;

        public WdScanGraphConfig()
        {
            InitializeComponent();
        }
        public void Init(ScanGraphItemParam graphparam)
        {
            DataContext = graphparam;
            this.graphparam = graphparam;
        }

        private void btnPreClick(object sender, RoutedEventArgs e)
        {
            // Changes Number in place on the shared parameter object, so bound views see the new
            // value before any save.
            graphparam.Number--;
        }

        private void btnNextClick(object sender, RoutedEventArgs e)
        {
            graphparam.Number++;
        }

        private void btnOkClick(object sender, RoutedEventArgs e)
        {
            ScanGraphParams.Current.Save();
        }
    }
}
