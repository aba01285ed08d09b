using FObjBase;
using System;

namespace LANROTEC.Thick.RemoteHistory
{
    /// <summary>
    /// 该接口负责Parse content, and return header.
    /// <para>Time 在Directory中的UserAccessDataBase#History中自动的对文件命名</para>
    /// </summary>
    public interface ILanrotecData
    {
        /// <summary>
        /// 解析出Time, 然后存储为日志
        /// </summary>
        DateTime Time { get; set; }

        /// <summary>
        /// 返回Header 
        /// </summary>
        /// <returns>Header 的 string格式</returns>
        string GetHeader();

        /// <summary>
        /// 返回Content String
        /// </summary>
        /// <returns></returns>
        string ToString();

        /// <summary>
        /// 把Content string 生成 对象
        /// </summary>
        /// <param name="header_str"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        bool TryParse(string header_str, string str);
    }
}
