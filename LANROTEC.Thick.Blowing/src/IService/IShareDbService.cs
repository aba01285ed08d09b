/*
 * Contract for a shared database: one asynchronous call whose reply is Db_Profile, two pushed
 * events whose argument types are named in Push attributes, and FinishProfile. Unlike the other
 * service contracts, it does not extend INotifyPropertyChanged.
 */
using System;
using FObjBase.Reflect;

namespace LANROTEC.Thick.Blowing.IService
{
    /// <summary>
    /// 共享数据库接口
    /// </summary>
    public interface IShareDbService
    {
        /// <summary>
        /// 客户端在启动的时候会拉取一次，拉取完才会去拉扫描帧
        /// </summary>
        [Call(typeof(Server.Model.Db_Profile))]
        void GetProfile(FObjBase.AsyncCBHandler asyncDelegate, object asyncContext);
        /// <summary>
        /// 无需长度限制的推送 改为事件
        /// </summary>
        [Push(typeof(ProfileChangedEventArgs))]
        event EventHandler ProfileChanged;
        [Push(typeof(ScanDataAddedEventArgs))]
        event EventHandler ScanDataAdded;
        void FinishProfile();
    }
}
