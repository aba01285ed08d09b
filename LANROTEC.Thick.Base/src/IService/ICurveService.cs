/*
 * Converts AD readings to values. CorrectWay, Flag and the Curves list are set with Apply beside
 * them, and AD2Value takes an AD and an AD2ValueFlag.
 */
using System.Collections.Generic;
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface ICurveService : INotifyPropertyChanged
    {
        CurveCorrectWay CorrectWay { get; set; }

        CurveType Flag { get; set; }

        List<CurveCell> Curves { get; set; }

        void Apply();

        int AD2Value(int ad, AD2ValueFlag flag);
    }
}
