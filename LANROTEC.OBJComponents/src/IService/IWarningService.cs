/*
 * Warning service contract: Enable switches it, IsRinging reports an active alarm, two buffers
 * hold warning history, and Reset and Silence act on it.
 */
using System.ComponentModel;
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.OBJComponents.IService
{
    public interface IWarningService : INotifyPropertyChanged
    {
        bool Enable { get; set; }
        bool IsRinging { get; }

        IBuffer<LanrotecData_WarningHistory> ReasonList { get; }
        IBuffer<LanrotecData_WarningHistory> NewestList { get; }
        void Reset();
        void Silence();

    }


}
