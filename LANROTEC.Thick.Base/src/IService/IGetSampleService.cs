/*
 * Sample settings and results. The velocity, range, window, search and grid settings, the check
 * flag and both error limits are set with Apply beside them. Samples and Features expose results,
 * and GetTempFilterDatas delivers data through an asynchronous callback.
 */
using System.ComponentModel;
using FObjBase;

namespace LANROTEC.Thick.Base.IService
{
    public interface IGetSampleService : INotifyPropertyChanged
    {
        bool Enable { get; set; }

        uint Velocity { get; set; }

        int Range { get; set; }

        int Window { get; set; }

        bool IsCheckByPercent { get; set; }

        double ErrPercent { get; set; }

        int ErrValue { get; set; }

        SampleCell[] Samples { get; }

        int Search { get; set; }

        SampleFeature[] Features { get; }

        int PosOfGrid { get; set; }

        void Apply();

        void GetTempFilterDatas(AsyncCBHandler asyncCB, object asyncContext);
    }
}
