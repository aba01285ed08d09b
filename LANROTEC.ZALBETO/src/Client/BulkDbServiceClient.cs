/*
 * Client-side proxy for IBulkDbService. Each method passes its request to the inherited Call by
 * method name, packs the arguments into an anonymous object, and passes the caller's
 * AsyncCBHandler and context through, so results arrive asynchronously.
 */
using LANROTEC.ZALBETO.IService;
using FObjBase;
using FObjBase.Reflect;
using System;
using System.ComponentModel;

namespace LANROTEC.ZALBETO.Client
{
    public class BulkDbServiceClient : Reflect_SeviceClient, IBulkDbService, INotifyPropertyChanged
    {
        #region 系统定义
      
        #endregion 系统定义

        #region 构造函数
        public BulkDbServiceClient(uint serviceId)
            : base(serviceId)
        {
        }
        public BulkDbServiceClient(uint serviceId, string connName)
            : base(serviceId, connName)
        {
        }

        #endregion 构造函数

        #region 属性

        /// <summary>
        /// Reports IBulkDbService, the interface this class also implements, as the one the base
        /// client works against.
        /// </summary>
        protected override Type InterfaceType
        {
            get { return typeof(IBulkDbService); }
        }
        private long _LastId;
        public long LastId
        {
            get { return _LastId; }
            // The early return on an equal value means PropertyChanged is raised only on a real
            // change.
            set { if (_LastId == value) return; _LastId = value; NotifyPropertyChanged("LastId"); }
        }
        #endregion 属性

        #region 方法

        public void GetFrame(long Id, AsyncCBHandler asyncDelegate, object asyncContext)
        {
            // The anonymous object takes its member names from the parameter names, so renaming Id
            // changes the argument name sent with the call.
            Call("GetFrame", new { Id }, asyncDelegate, asyncContext);
        }
        #endregion 方法

        #region 事件
        #endregion 事件

        #region 辅助方法

        [Call(typeof(GetStableFrameReponse))]
        public void GetStableFrame(long id, bool isPre, AsyncCBHandler asyncDelegate, object asyncContext)
        {
            Call("GetStableFrame", new { id, isPre }, asyncDelegate, asyncContext);
        }
        #endregion 辅助方法
    }
}
