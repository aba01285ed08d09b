/*
 * Reject filter settings with Apply beside them. It also exposes read-only filtered, rejected and
 * sigma data arrays, together with the PosOfGrid, PosLen and Target values reported with them.
 */
using System.ComponentModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface IRejectService : INotifyPropertyChanged
    {
        bool Enable { get; set; }

        double ThresholdRatio { get; set; }

        bool IsPercent { get; set; }

        double PSigma { get; set; }

        int Sigma { get; set; }

        int Range1 { get; set; }

        int Range2 { get; set; }

        int[] FilterDatas { get; }

        int[] RejectDatas { get; }

        int[] SigmaDatas { get; }

        int PosOfGrid { get; }

        int PosLen { get; }

        int Target { get; }

        void Apply();
    }
}
