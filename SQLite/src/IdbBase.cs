/*
 * Row contract requiring each record to expose a settable 64-bit ID.
 */
using NLog;
using System;

namespace SQLite
{
    /// <summary>
    /// 数据库表
    /// </summary>
    public interface IDbBase
    {
        Int64 ID { get; set; }

    }
}
