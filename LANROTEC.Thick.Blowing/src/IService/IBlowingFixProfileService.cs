using LANROTEC.Thick.Blowing.Common;
using FObjBase.Reflect;
using FObjBase;
using System.Collections.Generic;

namespace LANROTEC.Thick.Blowing.IService
{
    /// <summary>
    /// 增加固定剖面倒油服务
    /// Remote-facing operations on stored settings, keyed by product name; results come back
    /// through the callback rather than a return value.
    /// </summary>
    public interface IBlowingFixProfileService
    {
        /// <summary>
        /// Marked as pushed, so clients receive Param whenever the server changes it instead of
        /// polling for it.
        /// </summary>
        [PropertyPush]
        BlowingFixProfileParam Param { get; }
        /// <summary>
        /// 指定
        /// </summary>
        void Apply(BlowingFixProfileParam param);
        /// <summary>
        /// 获取列表
        /// </summary>
        [Call(typeof(List<string>))]
        void GetList(AsyncCBHandler asyncDelegate, object asyncContext);
        /// <summary>
        /// 删除
        /// </summary>
        void Del(string productname);
        /// <summary>
        /// 读取
        /// </summary>
        [Call(typeof(BlowingFixProfileParam))]
        void Read(string productname, AsyncCBHandler asyncDelegate, object asyncContext);
    }
}
