using FObjBase.Reflect;
using System;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.IService
{
    /// <summary>
    /// 测厚吹扫的检测类型
    /// </summary>
    public enum BlowingType
    {
        /// <summary>
        /// 扫描
        /// </summary>
        Scan = 0,
        /// <summary>
        /// 分段检测
        /// </summary>
        Fix,
    }
    /// <summary>
    /// Common settings for scan and fix blowing services; BType tells which one is running and
    /// cannot be set by clients.
    /// </summary>
    public interface IBlowingService : INotifyPropertyChanged
    {
        /// <summary>
        /// 通道个数 0-2
        /// </summary>
        int ChannelCnt { get; set; }
        /// <summary>
        /// 单集群的膜床个数
        /// </summary>
        int BPC { get; set; }
        /// <summary>
        /// 包记总个数
        /// </summary>
        int NBolts { get; }
        /// <summary>
        /// 支持检查映射时，从哪个包记开始
        /// </summary>
        int OrgBoltNo { get; set; }
        /// <summary>
        /// 是否开起包记名F1F2映射
        /// </summary>
        bool IsUsedMap { get; set; }
        /// <summary>
        /// 映射配置
        /// </summary>
        BoltMapCell[] Map { get; set; }
        /// <summary>
        /// Settings with setters take effect on the server only after Apply.
        /// </summary>
        bool IsProbeRight { get; set; }
        BlowingType BType { get; }

        void Apply();
        /// <summary>
        /// 接收吹扫数据
        /// </summary>
        [Push(typeof(RenZiJiaDataEventArgs))]
        event EventHandler DataEvent;
    }

    /// <summary>
    /// Typed delegate for handlers of RenZiJiaDataEventArgs; DataEvent itself is declared as a
    /// plain EventHandler.
    /// </summary>
    public delegate void RenZiJiaDataEventHandler(object sender, RenZiJiaDataEventArgs e);
}
