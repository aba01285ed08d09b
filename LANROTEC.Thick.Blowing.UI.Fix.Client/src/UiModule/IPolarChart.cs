/*
 * Defines settable chart properties and an ObservableCollection of values, whose add, remove and
 * replace events let bound views refresh.
 */
using System.Collections.ObjectModel;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public interface IPolarChart
    {
        int BoltCnt { get; set; }
        bool MPIsRight { get; set; }
        int OrgBoltNo { get; set; }
        double TolerancePercent { get; set; }
        double YRangePercent { get; set; }
        ObservableCollection<double> Values { get; set; }
    }
}
