/*
 * Stores thickness and heat records in the SQLite tables of a DbModel and answers queries about
 * them. Init must run first: it takes the model, prepares ErrorBuffer on the error table and reads
 * the highest ID into LastId. AddThickHeat writes a record with delete-then-insert in one
 * transaction, and raises PropertyChanged when LastId grows. GetFrame and GetStableFrame run their
 * query and call the given delegate with the result before they return. Every query and write
 * opens its own connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using FObjBase;
using LANROTEC.OBJComponents.Server;
using LANROTEC.ZALBETO.IService;
using SQLite;

namespace LANROTEC.ZALBETO.Server.Model
{
    /// <summary>
    /// 厚度与加热量的历史记录
    /// </summary>
    public class HistoryDb : IBulkDbService
    {
        DbModel dbModel;
        /// <summary>
        /// Remembers the last object added, by reference, so re-adding the same object keeps its ID
        /// and overwrites its row.
        /// </summary>
        Lc_ThickHeat lastThickHeat;

        public BufferError ErrorBuffer = new BufferError();

        /// <summary>
        /// 最新记录的 ID, 没有记录时 -1
        /// </summary>
        public long LastId { get; private set; } = -1;

        public event PropertyChangedEventHandler PropertyChanged;

        public void Init(DbModel dbModel)
        {
            this.dbModel = dbModel;
            ErrorBuffer.Init(dbModel.TbError);
            // With an empty table, LastId stays -1.
            var last = Find("ORDER BY ID DESC LIMIT 1").FirstOrDefault();
            if (last != null)
                LastId = last.ID;
        }

        /// <summary>
        /// 删除 month 个月 (30天) 之前的记录
        /// </summary>
        public void KeepDBSize(int month)
        {
            // The cutoff is month × 30 days before now, e.g. 3 gives 90 days, passed as
            // fixed-width text. Rows in both the thick-heat table and the error table are removed.
            string keepTime = (DateTime.Now - TimeSpan.FromDays(month * 30)).ToString("yyyy-MM-dd HH:mm:ss.fff");
            foreach (var table in new[] { dbModel.TbThickHeat.TableName, dbModel.TbError.TableName })
                Execute($"DELETE FROM {table} WHERE Time < @time", new SQLiteParameter("@time", keepTime));
        }

        /// <summary>
        /// 新记录马上得到 ID; 同一记录再次加入时, 更新它
        /// </summary>
        public void AddThickHeat(Lc_ThickHeat thickHeat)
        {
            if (!ReferenceEquals(thickHeat, lastThickHeat))
                thickHeat.ID = dbModel.TbThickHeat.FreeID;
            lastThickHeat = thickHeat;
            string insert = SQLiteHelper.GetInsertCommandText(Lc_AutoMapperProfile.Mapper.Map<Db_ThickHeat>(thickHeat));
            // The delete and insert share one transaction, so adding a record again replaces its
            // row instead of duplicating it.
            Execute($"DELETE FROM {dbModel.TbThickHeat.TableName} WHERE ID = @id", new SQLiteParameter("@id", thickHeat.ID), insert);
            // LastId only ever rises; rewriting an older record leaves it unchanged and raises no
            // event.
            if (thickHeat.ID > LastId)
            {
                LastId = thickHeat.ID;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LastId)));
            }
        }

        /// <summary>
        /// Id &gt; 0: 那条记录; 否则从最新往前数 -Id 条
        /// </summary>
        public void GetFrame(long Id, AsyncCBHandler asyncDelegate, object asyncContext)
        {
            // A value of zero or less counts back from the newest row: with LastId 50, Id 0 gives
            // 50 and Id -2 gives 48. The response carries the original Id, and if no row has that
            // ID, thickHeat is null.
            long id = Id > 0 ? Id : LastId + Id;
            var row = Find("WHERE ID = @id", new SQLiteParameter("@id", id)).FirstOrDefault();
            asyncDelegate(asyncContext, new GetFrameReponse() { Id = Id, thickHeat = ToLc(row) });
        }

        /// <summary>
        /// id 之前 (isPre) 或之后最近的稳定记录
        /// </summary>
        public void GetStableFrame(long id, bool isPre, AsyncCBHandler asyncDelegate, object asyncContext)
        {
            // The search starts strictly before or strictly after id, so the record at id itself
            // is never returned.
            string condition = isPre ? "WHERE IsStable = 1 AND ID < @id ORDER BY ID DESC LIMIT 1" : "WHERE IsStable = 1 AND ID > @id ORDER BY ID LIMIT 1";
            var row = Find(condition, new SQLiteParameter("@id", id)).FirstOrDefault();
            asyncDelegate(asyncContext, new GetStableFrameReponse() { id = id, isPre = isPre, thickHeat = ToLc(row) });
        }

        static Lc_ThickHeat ToLc(Db_ThickHeat row)
        {
            return row == null ? null : Lc_AutoMapperProfile.Mapper.Map<Lc_ThickHeat>(row);
        }

        /// <summary>
        /// The condition is appended after SELECT * FROM the thick-heat table; values go in through
        /// the bound parameters.
        /// </summary>
        List<Db_ThickHeat> Find(string condition, params SQLiteParameter[] parameters)
        {
            using (var conn = new SQLiteConnection(dbModel.sqliteHelper.ConnectionString))
            using (var cmd = new SQLiteCommand($"SELECT * FROM {dbModel.TbThickHeat.TableName} {condition}", conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                var table = new DataTable();
                table.Load(cmd.ExecuteReader());
                return SQLiteHelper.ToObjs<Db_ThickHeat>(table);
            }
        }

        /// <summary>
        /// 一个事务: sql, 然后 then 里的命令
        /// </summary>
        void Execute(string sql, SQLiteParameter parameter, params string[] then)
        {
            // If any command throws, Commit is not reached and disposing the transaction rolls
            // everything back.
            using (var conn = new SQLiteConnection(dbModel.sqliteHelper.ConnectionString))
            {
                conn.Open();
                using (var tran = conn.BeginTransaction())
                {
                    var cmd = new SQLiteCommand(sql, conn, tran);
                    cmd.Parameters.Add(parameter);
                    cmd.ExecuteNonQuery();
                    foreach (var s in then)
                        new SQLiteCommand(s, conn, tran).ExecuteNonQuery();
                    tran.Commit();
                }
            }
        }
    }
}
