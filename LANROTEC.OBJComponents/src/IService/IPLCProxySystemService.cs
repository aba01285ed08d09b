using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LANROTEC.OBJComponents.IService
{
    /// <summary>
    /// IPLCProxySystemService是IPLCProxyService的完全集中调度服务, IPLCProxyService不用注册
    /// </summary>
    public interface IPLCProxySystemService : INotifyPropertyChanged
    {
        /// <summary>
        /// Read this before relying on values from ObjNames.
        /// </summary>
        Boolean IsConnectedWithPLC { get; }
        /// <summary>
        /// [ObjName-Notifier]
        /// </summary>
        Dictionary<string, INotifyPropertyChanged> ObjNames { get; }
        /// <summary>
        /// 简化定制方法，直接参数 
        /// </summary>
        /// <param name="objname"></param>
        /// <param name="propertynames"></param>
        /// <param name="planID">不建议使用Server执行，应该使用Client进行控制</param>
        void SetPlan(string objname, IEnumerable<string> propertynames, Int64 planID);
        /// <param name="objname"></param>
        /// <param name="propertynames"></param>
        /// <param name="setPlanReponse">计划的回复方法，而不是server代理</param>
        /// <param name="context"></param>
        void SetPlan(String objname, IEnumerable<string> propertynames, SetPlanReponseHandler setPlanReponse, object context);
        /// <summary>
        /// 供定制好计划
        /// </summary>
        /// <param name="planID"></param>
        void FeedPlan(long planID);
        /// <summary>
        /// Call this when a subscription is no longer needed so its plan stops being kept.
        /// </summary>
        void RemovePlan(long planID);
    }

}
