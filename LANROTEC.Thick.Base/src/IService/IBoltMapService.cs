/*
 * Observable bolt-layout settings. FirstBoltNo, the Bolts collection, the border type, the border
 * bolt numbers and Smooth are edited, with Apply and ApplyBorder next to them. Get-only values
 * such as LastBoltNo, BoltInterval and PosBegin report layout figures that callers cannot set, and
 * ActiveEvent notifies subscribers.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;
using Misc;

namespace LANROTEC.Thick.Base.IService
{
    public interface IBoltMapService : INotifyPropertyChanged
    {
        int FirstBoltNo { get; set; }

        ObservableCollection<Range> Bolts { get; }

        void Apply();

        int LastBoltNo { get; }

        int BoltInterval { get; }

        int BoltWidth { get; }

        int PosBegin { get; }

        int PosEnd { get; }

        BORDER_TYPE BorderType { get; set; }

        int BorderBoltNo_B { get; set; }

        int BorderBoltNo_E { get; set; }

        int Smooth { get; set; }

        void ApplyBorder();

        event ActiveEventHandler ActiveEvent;
    }
}
