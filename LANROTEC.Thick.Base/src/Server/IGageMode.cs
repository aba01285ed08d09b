/*
 * A gage mode that reports its CTRL_STATE and a running flag. Start returns a bool, and Stop ends
 * the mode.
 */
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.Server
{
    public interface IGageMode : INotifyPropertyChanged
    {
        CTRL_STATE GMState { get; }

        bool IsRunning { get; }

        bool Start();

        void Stop();
    }
}
