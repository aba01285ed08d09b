/*
 * Contract for scan-warning settings: three readable and writable values with change notification,
 * plus Apply, which takes no arguments.
 */
using FObjBase.Reflect;
using FObjBase;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.IService
{
    public interface IScanWarningService : INotifyPropertyChanged
    {
        /// <summary>
        /// 使能请求
        /// </summary>
        bool Enable { get; set; }
        /// <summary>
        /// 是否自动分配目标p
        /// </summary>
        bool IsAutoTarget { get; set; }
        /// <summary>
        /// 允许超出阈值的检测帧个数
        /// </summary>
        int AlarmCnt_Tolerance { get; set; }

        void Apply();
    }
}
