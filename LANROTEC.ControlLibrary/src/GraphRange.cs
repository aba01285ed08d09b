/*
 * Defines the contract of a range chart control, the per-point record it plots, and two selector
 * enums.
 */
using System;
using System.Collections.ObjectModel;

namespace LANROTEC.ControlLibrary
{
    public interface IGraphRange
    {
        string Title { get; set; }
        string Title2 { get; set; }

        string CalState { get; set; }
        int EmptyValue { get; set; }

        int Multi { get; set; }
        bool IsPercent { get; set; }
        bool IsAutoTarget { get; set; }

        ObservableCollection<GraphRangeData> DataSource { get; set; }
        int DataCnt { get; set; }

        
        GraphRangeType Type { get; set; }
        int Target { get; set; }
        int Alarm { get; set; }
        
        event EventHandler ShowSettingDialogEvent;
    }

    /// <summary>
    /// Being a struct, each record is copied out of the collection, so changing a point means
    /// replacing the element.
    /// </summary>
    public struct GraphRangeData
    {
        public DateTime Time;
        public int Avg;
        public int Sigma;
        public bool InCtrl;
    }

    public enum GraphRangeType { Sigma2, Avg, All };
    public enum GraphRangeXAxisType { Time, Index}
}
