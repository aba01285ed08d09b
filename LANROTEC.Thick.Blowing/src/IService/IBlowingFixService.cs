/*
 * Extends IBlowingService with one asynchronous call, GetADList, whose reply type GetADListReponse
 * is named in its Call attribute.
 */
using FObjBase.Reflect;
using FObjBase;
using System;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.IService
{
    public interface IBlowingFixService : IBlowingService, INotifyPropertyChanged
    {
        /// <summary>
        /// 采集包记
        /// </summary>
        /// <param name="begin">开始时间</param>
        [Call(typeof(GetADListReponse))]
        void GetADList(DateTime begin, AsyncCBHandler asyncDelegate, object asyncContext);
    }
}
