/*
 * Alarm page: the reason list is bound to the Record collection of the given WarningReasonWindow,
 * so it updates with it. The history list is loaded once in Init from the newest 100 records, in
 * reversed order. The silence and reset buttons forward to the warning service, so Init must run
 * before they are clicked.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using Unity;

namespace LANROTEC.Thick.Base.UI
{
    /// <summary>
    /// 报警表: 当前的报警原因, 以及最近的报警历史
    /// </summary>
    public partial class PgErrorTable2 : Page
    {
        IWarningService warningService;

        public PgErrorTable2()
        {
            InitializeComponent();
        }

        public void Init(IUnityContainer container, IWarningService warningService, WarningReasonWindow warningReasonWindow)
        {
            this.warningService = warningService;
            listView_reason.ItemsSource = warningReasonWindow.Record;
            warningService.NewestList.GetRecord(100, (asyncContext, retData) =>
            {
                var items = (retData as GetRecordReponse<LanrotecData_WarningHistory>)?.Items;
                // If the reply is not a record response, or it has no items, ItemsSource becomes
                // null and the history list is empty.
                listView_history.ItemsSource = items?.Reverse().ToList();
            }, null);
        }

        private void button_silence_Click(object sender, RoutedEventArgs e)
        {
            warningService.Silence();
        }

        private void button_reset_Click(object sender, RoutedEventArgs e)
        {
            warningService.Reset();
        }

        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
