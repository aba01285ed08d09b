using FObjBase;
using System;
using System.Collections.Generic;

namespace LANROTEC.Thick.RemoteHistory
{
    /// <summary>
    /// 每一个profile name 生成一个文件保存某类存储记录
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IHistory<T> : IRemoteHistory where T : ILanrotecData
    {
        /// <summary>
        /// Each profile name yields its own file, so this name decides where records are grouped.
        /// </summary>
        String FileNameCustom { get; set; }
        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="t_array"></param>
        void AddRange(IEnumerable<T> t_array);

        /// <summary>
        /// Prefer AddRange for batches of records.
        /// </summary>
        void Add(T t);
        String RootPath { get; set; }
    }

}
