/*
 * Controls a gage-info run. Start returns a bool and Stop ends the run, while Progress, IsRunning,
 * DataOK and the forward and backward data lists report its status and results.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface IGageInfoService : INotifyPropertyChanged
    {
        int PosLen { get; }

        int PosOfGrid { get; }

        List<int> ForwData { get; }

        List<int> BackwData { get; }

        bool DataOK { get; }

        int Progress { get; }

        bool IsRunning { get; }

        bool Start();

        void Stop();
    }
}
