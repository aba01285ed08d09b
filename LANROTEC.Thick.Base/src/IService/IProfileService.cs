/*
 * Product profile settings named by PName, covering target, alarm, compensation, shift and the
 * bolt and data number ranges. It inherits Apply and the named-list operations from
 * IListParamService.
 */
using System.ComponentModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface IProfileService : IListParamService, INotifyPropertyChanged
    {
        string PName { get; set; }

        int Target { get; set; }

        int Alarm { get; set; }

        double Comp { get; set; }

        int Shift { get; set; }

        int BeginNo { get; set; }

        int EndNo { get; set; }

        int DataBeginNo { get; set; }

        int DataEndNo { get; set; }
    }
}
