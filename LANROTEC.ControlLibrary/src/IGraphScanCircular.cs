/*
 * Describes the settings and integer data source of a circular scan chart, with a settings-dialog
 * event for the implementing control.
 */
using System;
using System.Collections.ObjectModel;

namespace LANROTEC.ControlLibrary
{
    /// <summary>
    /// 圆周模式扫描 模型
    /// </summary>
    public interface IGraphScanCircular
    {
        int BoltCnt { get; set; }
        int ManualCnt { get; set; }
        bool MPIsRight { get; set; }
        int OrgBoltNo { get; set; }
        int BoltNoWithManual1st { get;  set; }
        int Alarm { get; set; }
        int Target { get; set; }
        int EmptyValue { get; set; }
        /// <summary>
        /// Unlike the other graph contracts, Multi here is a double.
        /// </summary>
        double Multi { get; set; }
        string Title { get; set; }
        string Title2 { get; set; }

        ObservableCollection<int> DataSource { get; set; }
        event EventHandler ShowSettingDialogEvent;
    }
}
