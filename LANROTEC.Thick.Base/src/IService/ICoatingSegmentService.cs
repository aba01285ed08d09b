/*
 * Coating segment settings and history. The flags, counts, index and two warning tolerances are
 * set with Apply beside them, while Profile has its own ProfileApply. Recent exposes history
 * records as an observable collection, and Last exposes a single record.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface ICoatingSegmentService : INotifyPropertyChanged
    {
        bool Enable { get; set; }

        bool EnSave { get; set; }

        int SaveCnt { get; set; }

        int RecentCnt { get; set; }

        int InIdxOfVSide { get; set; }

        double WarningTol_Total { get; set; }

        double WarningTol_Distance { get; set; }

        void Apply();

        CoatingSegmentProfile Profile { get; }

        void ProfileApply();

        ObservableCollection<LanrotecData_CoatingSegmentHistory> Recent { get; }

        LanrotecData_CoatingSegmentHistory Last { get; }
    }
}
