/*
 * Stores warning-history records in an SQLite table through BufferSQLite, converting each record
 * to a DB_Error row on write and back on read. Init must run before use, because it passes the
 * table and both mappings to the base class, which then counts the rows already stored.
 */
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.Server.Model;

namespace LANROTEC.OBJComponents.Server
{
    /// <summary>
    /// 警报缓存数据 
    /// 使用Sqlite作为数据缓存记录
    /// 支持历史记录动态调取
    /// </summary>
    public class BufferError : BufferSQLite<LanrotecData_WarningHistory, DB_Error>
    {
        /// <summary>
        /// 设置存储
        /// </summary>
        /// <param name="dbTable"></param>
        public void Init(SQLite.DBTable<DB_Error> dbTable)
        {
            Init(dbTable, mapLc2Db, mapDb2Lc);
        }

        /// <summary>
        /// Only ERR_STATE.ON stores IsOn as true, so after a round trip every other state reads
        /// back as OFF.
        /// </summary>
        static DB_Error mapLc2Db(LanrotecData_WarningHistory lc)
        {
            return new DB_Error()
            {
                ID = lc.ID,
                Time = lc.Time,
                ErrCode = lc.ErrCode,
                Descrption = lc.Description,
                Accessory = lc.Accessory,
                IsOn= lc.State== ERR_STATE.ON,
            };
        }

        static LanrotecData_WarningHistory mapDb2Lc(DB_Error db)
        {
            return new LanrotecData_WarningHistory()
            {
                ID = db.ID,
                Time = db.Time,
                ErrCode = db.ErrCode,
                Description = db.Descrption,
                Accessory = db.Accessory,
                State=(db.IsOn?ERR_STATE.ON:ERR_STATE.OFF),
                
            };
        }
    }
}
