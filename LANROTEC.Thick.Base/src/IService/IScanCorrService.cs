/*
 * Scan correction over two groups, Group0 and Group1. Start, Smooth and Clear take a group index.
 * Ing and Progress report state, and Apply sits beside the settable timer, smoothing and
 * valid-range settings.
 */
using System.ComponentModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface IScanCorrService : INotifyPropertyChanged
    {
        bool Enable { get; set; }

        int Progress { get; }

        bool Ing { get; }

        int ScanTimer { get; set; }

        int SmoothFactor { get; set; }

        int ValidBegin { get; set; }

        int ValidEnd { get; set; }

        int PosOfGrid { get; }

        int PosLen { get; }

        IScanCorrGroup Group0 { get; }

        IScanCorrGroup Group1 { get; }

        void Start(int groupindex);

        void Smooth(int groupindex);

        void Clear(int groupindex);

        void Apply();
    }
}
