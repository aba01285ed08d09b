/*
 * Keeps Record in step with the warning service's ReasonList. Record stays empty until ReasonList
 * first reports a change in Count or NewestID after Init. Each such change requests all Count
 * records and replaces the whole collection, so the listBox bound to Record shows only the latest
 * reply.
 */
using System.Collections.ObjectModel;
using LANROTEC.ControlLibrary;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;

namespace LANROTEC.Thick.Base.UI
{
    /// <summary>
    /// 当前的报警原因; Record 跟随报警服务的 ReasonList
    /// </summary>
    public partial class WarningReasonWindow : WindowBigClose
    {
        public ObservableCollection<LanrotecData_WarningHistory> Record { get; } = new ObservableCollection<LanrotecData_WarningHistory>();

        public WarningReasonWindow()
        {
            InitializeComponent();
            listBox_record.ItemsSource = Record;
        }

        public void Init(IWarningService warningService)
        {
            var reasons = warningService.ReasonList;
            reasons.PropertyChanged += (s, e) =>
            {
                // Changes to other properties are ignored, so they never cause a reload.
                if (e.PropertyName == nameof(reasons.Count) || e.PropertyName == nameof(reasons.NewestID))
                    reasons.GetRecord(reasons.Count, (asyncContext, retData) =>
                    {
                        Record.Clear();
                        var items = (retData as GetRecordReponse<LanrotecData_WarningHistory>)?.Items;
                        if (items != null)
                            foreach (var item in items)
                                Record.Add(item);
                    }, null);
            };
        }
    }
}
