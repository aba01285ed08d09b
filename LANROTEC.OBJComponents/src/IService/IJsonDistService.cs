using System;
using FObjBase;
using Newtonsoft.Json.Linq;

namespace LANROTEC.OBJComponents.IService
{
    /// <summary>
    /// means, if you want to share values among programs, please use this serivce\n
    /// 通过JsonDist服务向各个程序分享数据
    /// [注册为Property：Report；Sync:Boolean；GWC：0xFF]
    /// </summary>
    public interface IJsonDistService
    {
        /// <summary>
        /// The value comes back through asyncCB rather than as a return, so callers must not block
        /// waiting for it.
        /// </summary>
        void GetValue(string key, AsyncCBHandler asyncCB, Object asyncContext);
        /// <summary>
        /// Values are JObject, so every program sharing a key must agree on its JSON shape.
        /// </summary>
        void SetValue(string key, JObject value);
        event JsonDistValueChangedEventHandler ValueChanged;
    }
    /// <summary>
    /// The plan id handed to this callback is what FeedPlan and RemovePlan take later.
    /// </summary>
    public delegate void SetPlanReponseHandler(Int64 planid, Object context);

    public delegate void JsonDistValueChangedEventHandler(Object sender, JsonDistValueValueChangedEventArgs e);
}
