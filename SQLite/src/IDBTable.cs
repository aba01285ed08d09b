/*
 * Contract for a table wrapper: exposes its name and DDL text, can create the table, tracks the
 * next usable ID, and is bound to a SQLiteHelper through Init.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Linq.Expressions;

namespace SQLite
{
    public interface IDBTable
    {
        string TableName { get; }
        /// <summary>
        /// 该表的数据定义
        /// </summary>
        String DDL { get; }

        /// <summary>
        /// 建表
        /// </summary>
        void Create();

        /// <summary>
        /// 可以使用的ID
        /// </summary>
        Int64 FreeID { get; set; }

        void Init(SQLiteHelper sQLiteHelper);
    }
}
