/*
 * Declares the SQLite database context and the four row types it stores: profiles, per-scan
 * records, trend records and sample records. DbModel exposes one table object per row type plus a
 * shared error table, and hands its base helper to the IErrorDBModel interface so error-logging
 * code can use the same connection. Every row type keys on a long ID and numbers its properties
 * with PropertyIndex from 0 in declaration order.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SQLite;

///<summont 数据库相关的类型>///

namespace LANROTEC.Thick.Blowing.Server.Model
{
    public class DbModel : SQLiteDbContext, LANROTEC.OBJComponents.Server.Model.IErrorDBModel
    {
        /// <summary>
        /// Chains to the path constructor below with a fixed absolute path, so callers that pass no
        /// path always open that same file.
        /// </summary>
        public DbModel(): this(@"D:\blowingdata\thickness.sqlite3") { }
        public SQLite.DBTable<Db_Profile> TbProfile { get; } = new SQLite.DBTable<Db_Profile>();

        public SQLite.DBTable<Db_ScanData> TbScanData { get;} = new SQLite.DBTable<Db_ScanData>();

        public SQLite.DBTable<Db_TrendData> TbTrendData { get; } = new SQLite.DBTable<Db_TrendData>();

        public SQLite.DBTable<Db_Sample> TbSample { get; } = new SQLite.DBTable<Db_Sample>();

        public SQLite.DBTable<LANROTEC.OBJComponents.Server.Model.DB_Error> TbError { get; } = new SQLite.DBTable<LANROTEC.OBJComponents.Server.Model.DB_Error>();

        /// <summary>
        /// An explicit interface implementation that returns the helper inherited from
        /// SQLiteDbContext, so it is reachable only through an IErrorDBModel reference.
        /// </summary>
        SQLiteHelper LANROTEC.OBJComponents.Server.Model.IErrorDBModel.sqliteHelper { get { return sqliteHelper; } }

        /// <summary>
        /// Passes the path straight to the base context, which owns the connection used by all five
        /// tables.
        /// </summary>
        public DbModel(string dbpath):base(dbpath) { }
    }

    ///<summary>轮廓文件</summary>
    [Table("Profile")]
    public class Db_Profile
    {
        [Key,PropertyIndex(0)]
        public long ID { get; set; }
        [PropertyIndex(1)]
        public string PName { get; set; }
        [PropertyIndex(2)]
        public string OrderNo { get; set; }
        [PropertyIndex(3)]
        public string Number { get; set; }
        [PropertyIndex(4)]
        public DateTime StartTime { get; set; }
        [PropertyIndex(5)]
        public DateTime EndTime { get; set; }
        [PropertyIndex(6)]
        public bool IsFinished { get; set; }
        [PropertyIndex(7)]
        public double Target { get; set; }
        /// <summary>
        /// Stored as a percentage next to Target rather than as an absolute band, so readers must
        /// scale it by Target.
        /// </summary>
        [PropertyIndex(8)]
        public double TolerancePercent { get; set; }
    }

    ///<summary>扫描记录 每一次扫描的记录</summary>
    [Table("ScanData")]
    public class Db_ScanData
    {
        [Key, PropertyIndex(0)]
        public long ID { get; set; }
        [PropertyIndex(1)]
        public DateTime Time { get; set; }
        [PropertyIndex(2)]
        public DateTime EndTime { get; set; }
        [PropertyIndex(3)]
        public bool IsBackw { get; set; }
        [PropertyIndex(4)]
        public Double RPeriod { get; set; }
        [PropertyIndex(5)]
        public int RCnt { get; set; }
        [PropertyIndex(6)]
        public int OrgBoltNo { get; set; }
        [PropertyIndex(7)]
        public double RAngle { get; set; }
        [PropertyIndex(8)]
        public double FilmLength { get; set; }
        [PropertyIndex(9)]
        public double FilmVelocity { get; set; }
        [PropertyIndex(10)]
        public double K { get; set; }
        /// <summary>
        /// The thickness series and bolt map are each stored as one text column, so their format is
        /// whatever the writing code produces.
        /// </summary>
        [PropertyIndex(11)]
        public string Thicks { get; set; }
        [PropertyIndex(12)]
        public string Boltmap { get; set; }
    }

    ///<summary>趋势记录</summary>
    [Table("TrendData")]
    public class Db_TrendData
    {
        [Key, PropertyIndex(0)]
        public long ID { get; set; }
        [PropertyIndex(1)]
        public DateTime Time { get; set; }
        [PropertyIndex(2)]
        public Double K { get; set; }
        [PropertyIndex(3)]
        public string Thicks { get; set; }
    }

    ///<summary>ADs</summary>
    [Table("Sample")]
    public class Db_Sample
    {
        [Key, PropertyIndex(0)]
        public long ID { get; set; }
        [PropertyIndex(1)]
        public DateTime Time { get; set; }
        /// <summary>
        /// Sample values share a single text column per row, keyed only by ID and Time.
        /// </summary>
        [PropertyIndex(2)]
        public string SampleADs { get; set; }
    }
}
