/*
 * Contract for a remotely managed history store: KeeyDay and SaveRows hold retention settings,
 * CurrRows, CurrPath and CurrDays report the current state, and Apply submits the settings.
 */
using FObjBase;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LANROTEC.Thick.RemoteHistory
{
    public delegate void GetPathsReponseHandler(List<String> paths, Object state);
    public delegate void GetRootPathReponseHandler(String rootpath, Object state);
    public interface IRemoteHistory : INotifyPropertyChanged
    {
        /// <summary>
        /// 保存的天数
        /// </summary>
        int KeeyDay { get; set; }
        /// <summary>
        /// 保存的行数
        /// </summary>
        int SaveRows { get; set; }
        int CurrRows { get; }
        String CurrPath { get; }
        int CurrDays { get; }
        /// <summary>
        /// 用来向服务器上提交SaveDay &amp; SaveBytes
        /// </summary>
        void Apply();
        void Flush();
        /// <summary>
        /// Returns nothing directly; the matching paths reach return_func along with the caller's
        /// state object, and GetRootPath answers the same way.
        /// </summary>
        void GetPaths(DateTime dt_begin, DateTime dt_end, String profilename,GetPathsReponseHandler return_func, Object state);
        void GetRootPath(GetRootPathReponseHandler return_func, Object state);
    }
}
