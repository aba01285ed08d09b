/*
 * One scan-correction group, holding an average AD value and its forward and backward data lists.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface IScanCorrGroup : INotifyPropertyChanged
    {
        int AvgAD { get; set; }

        List<int> ForwDatas { get; }

        List<int> BackwDatas { get; }
    }
}
