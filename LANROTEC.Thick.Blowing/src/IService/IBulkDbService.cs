using FObjBase.Reflect;
using FObjBase;
using PropertyChanged;
using System;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.IService
{
    /// <summary>
    /// State of the recorded data store; clients can read these properties but cannot set them.
    /// </summary>
    public interface IBulkDbService : INotifyPropertyChanged
    {
        /// <summary>
        /// 最后一个扫描帧的ID号
        /// </summary>
        long LastScanDataId { get; }
        /// <summary>
        /// 最后一个剖面的ID号
        /// </summary>
        long LastProfileId { get; }
        /// <summary>
        /// 最后一帧的时间戳
        /// </summary>
        DateTime LastTimestamp { get; }
        /// <summary>
        /// 当前数据回放的开始时间
        /// </summary>
        DateTime StartTime { get; }
        /// <summary>
        /// 当前数据回放的结束时间
        /// </summary>
        DateTime EndTime { get; }
        /// <summary>
        /// 是否已经数据回放完毕
        /// </summary>
        bool IsFinished { get; }

        /// <summary>
        /// 每帧的数据都触发，但错过了也没关系
        /// </summary>
        [Push(typeof(BulkDbTempFrameChangedEventArgs))]
        event EventHandler TempFrameChanged;
        /// <summary>
        /// 采集临时帧
        /// </summary>
        [Call(typeof(BulkDbTempFrameChangedEventArgs))]
        void GetTempFrame(AsyncCBHandler asyncDelegate, object asyncContext);
        /// <summary>
        /// 采集剖面
        /// </summary>
        [Call(typeof(Pack_GetProfileReponse))]
        void GetProfile(Pack_GetProfileRequest request, AsyncCBHandler asyncDelegate, object asyncContext);
        /// <summary>
        /// 采集帧
        /// </summary>
        [Call(typeof(Pack_GetFrameReponse))]
        void GetFrame(Pack_GetFrameRequest request, AsyncCBHandler asyncDelegate, object asyncContext);
        /// <summary>
        /// 采集趋势图
        /// </summary>
        [Call(typeof(Pack_GetTrendReponse))]
        void GetTrend(Pack_GetTrendRequest request, AsyncCBHandler asyncDelegate, object asyncContext);

        /// <summary>
        /// 通知切换到下一个Profile，剖面数到下个Profile重新清零
        /// 当长期运行（如几个月）要让剖面id做到 1 时可用此方法、不影响扫描帧
        /// </summary>
        void Finish();
    }
}
