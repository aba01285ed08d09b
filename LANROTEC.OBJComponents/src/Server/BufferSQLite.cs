/*
 * Presents an SQLite table as an append-only buffer whose IDs are row positions 0..Count-1 in ID
 * order. Count is read from the table once at Init and is then tracked in memory. Add and AddRange
 * give each record an ID from the table, turn it into an INSERT statement, pass the statements to
 * QueryTranAsync, and then raise BufferChanged with the new Count and NewestID. GetRecord reads a
 * window of rows with ORDER BY ID LIMIT on a separate task and hands the result to a callback. The
 * two-parameter class maps between an in-memory type and a row type; the one-parameter class
 * stores its type directly.
 */
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using FObjBase;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace LANROTEC.OBJComponents.Server
{
    /// <summary>
    ///使用SQLite存储的BufferSQLite，TLc中可以有虚拟属性，而TDb仅需要包含关心的属性
    /// </summary>
    public class BufferSQLite<TLc, TDb> : IBufferAdd<TLc>, INotifyPropertyChanged
        where TLc : SQLite.IDbBase, new()
        where TDb : SQLite.IDbBase, new()
    {
        DBTable<TDb> dbTable;
        SQLiteHelper sqliteHelper;
        /// <summary>
        /// Conversions supplied to Init: mapLc2Db runs before every INSERT, and mapDb2Lc runs for
        /// every row that GetRecord reads.
        /// </summary>
        Func<TLc, TDb> mapLc2Db;
        Func<TDb, TLc> mapDb2Lc;
        /// <summary>
        /// Derived from Count, so it is -1 when the table is empty; otherwise it is the zero-based
        /// position of the last row in ID order, which GetRecord uses as an offset.
        /// </summary>
        public int NewestID { get => Count - 1; }
        public int Count { get; private set; } = 0;

        public int Capacity { get;set; } = Int32.MaxValue;
        public event NotifyBufferChangedEventHandler<TLc> BufferChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public BufferSQLite() { }

        /// <summary>
        /// Must run before any other member, because every method relies on dbTable and
        /// sqliteHelper set here; it finishes by loading the row count.
        /// </summary>
        public void Init(DBTable<TDb> dbTable, Func<TLc, TDb> mapLc2Db, Func<TDb, TLc> mapDb2Lc)
        {
            this.dbTable = dbTable;
            this.sqliteHelper = this.dbTable.sqliteHelper;
            this.mapLc2Db = mapLc2Db;
            this.mapDb2Lc = mapDb2Lc;
            Load();
        }

        void Load()
        {
            // Starting Count from the stored rows lets NewestID and GetRecord continue after a
            // restart.
            var ret = sqliteHelper.ExecuteScalar("SELECT COUNT(*) FROM " + dbTable.TableName);
            int cnt = System.Convert.ToInt32(ret);
            Count = cnt;
        }
        public void Add(TLc lc)
        {
            //apply to db
            lc.ID = dbTable.FreeID;
            var list = new List<string>();
            // The ID is assigned from dbTable.FreeID before mapping, so the inserted row and the
            // item in the event carry the same ID.
            var sql = SQLiteHelper.GetInsertCommandText(mapLc2Db(lc));
            list.Add(sql);
            sqliteHelper.QueryTranAsync(list);

            // Count rises as soon as the statement is handed to QueryTranAsync; nothing here
            // awaits or checks that write.
            Count++;
            //
            if (this.BufferChanged == null)
                return;
            this.BufferChanged(this, new NotifyBufferChangedEventArgs<TLc>()
            {
                Action = NotifyBufferChangedAction.Add,
                EndingID = NewestID,
                Count = 1,
                Items = new TLc[] { lc }, //仅提示数据类型
                BufferCount = Count,
                BufferNewestID = NewestID
            });
        }

        public void AddRange(IEnumerable<TLc> lcs)
        {
            // Empty input returns here with no INSERT and no event. lcs is enumerated several
            // times (here, in the loop, in the Count update and in the event), so it must yield
            // the same items each time.
            bool isempty = lcs.Count() == 0;
            if (isempty)
                return;

            var list = new List<string>();
            foreach (var lc in lcs)
            {
                lc.ID = dbTable.FreeID;
                var sql = SQLiteHelper.GetInsertCommandText(mapLc2Db(lc));
                list.Add(sql);
            }
            // All of the INSERT statements go to QueryTranAsync in a single call.
            sqliteHelper.QueryTranAsync(list);

            Count = Count + lcs.Count();

            if (this.BufferChanged == null)
                return;
            this.BufferChanged(this, new NotifyBufferChangedEventArgs<TLc>()
            {
                Action = NotifyBufferChangedAction.Add,
                EndingID = NewestID,
                Count = lcs.Count(),
                Items = lcs,  //仅提示数据类型
                BufferCount = Count,
                BufferNewestID = NewestID
            });
        }


        public void Reset()
        {
            var list = new List<string>();
            // Deletes every row; Count then becomes 0, so NewestID is -1 and the event reports
            // EndingID -1.
            var sql = "DELETE FROM " + dbTable.TableName;
            list.Add(sql);
            sqliteHelper.QueryTranAsync(list);

            Count = 0;

            BufferChanged?.Invoke(this, new NotifyBufferChangedEventArgs<TLc>()
            {
                Action = NotifyBufferChangedAction.Reset,
                EndingID = -1,
                Count = 0,
                BufferCount = Count,
                BufferNewestID = NewestID
            });
        }

        public async void GetRecord(Int32 last_id, Int32 count, AsyncCBHandler asyncCB, object asyncContext)
        {
            // With no rows, the callback runs at once on the caller's thread with LastID 0 and
            // null Items.
            if (Count==0)
            {
                asyncCB(asyncContext, new IService.GetRecordReponse<TLc>() { LastID = 0, Items = null});
                return;
            }

            // The query runs inside a task from Task.Factory.StartNew, so the callback is invoked
            // from that task and may run after this method has returned.
            await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var rsp = new IService.GetRecordReponse<TLc>();
                // Row positions, not stored IDs, select the rows: last_id 9 with count 5 gives
                // LIMIT 5,5, which is rows 5..9 in ID order, while count 20 clamps first to 0 and
                // gives LIMIT 0,10.
                int first = Math.Max(0, last_id - count + 1);
                List<TDb> dbs = dbTable.Find(string.Format("ORDER BY ID LIMIT {0},{1}", first, last_id - first + 1));
                // LastID repeats the requested last_id even when fewer rows come back.
                rsp.LastID = last_id;
                List<TLc> lcs = new List<TLc>();
                foreach (TDb db in dbs)
                {
                    lcs.Add(mapDb2Lc(db));
                }
                rsp.Items = lcs;
                asyncCB(asyncContext, rsp);
            });
        }
        /// <summary>
        /// Newest count records; with count above Count, all of them.
        /// </summary>
        public void GetRecord(Int32 count, AsyncCBHandler asyncCB, object asyncContext)
        {
            GetRecord(NewestID, count, asyncCB, asyncContext);
        }
    }


    /// <summary>
    /// 使用SQLite存储的BufferSQLite，TDb不可以有虚拟属性
    /// </summary>
    public class BufferSQLite<TDb> : IBufferAdd<TDb>, INotifyPropertyChanged
        where TDb : SQLite.IDbBase, new()
    {
        DBTable<TDb> dbTable;
        SQLiteHelper sqliteHelper;
        public int NewestID { get => Count - 1; }
        public int Count { get; private set; } = 0;

        public int Capacity { get; set; } = Int32.MaxValue;
        public event NotifyBufferChangedEventHandler<TDb> BufferChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public BufferSQLite()
        {
        }

        /// <summary>
        /// Follows the same rule as the mapped variant: call this before use, and it ends by
        /// counting the rows already stored.
        /// </summary>
        public void Init(DBTable<TDb> dbTable)
        {
            this.dbTable = dbTable;
            this.sqliteHelper = this.dbTable.sqliteHelper;
            Load();
        }

        void Load()
        {
            var ret = sqliteHelper.ExecuteScalar("SELECT COUNT(*) FROM " + dbTable.TableName);
            int cnt = System.Convert.ToInt32(ret);
            Count = cnt;
        }
        public void Add(TDb db)
        {
            //apply to db
            db.ID = dbTable.FreeID;
            var list = new List<string>();
            // The record is inserted as it is, so the ID set from dbTable.FreeID is the ID that
            // gets stored.
            var sql = SQLiteHelper.GetInsertCommandText(db);
            list.Add(sql);
            sqliteHelper.QueryTranAsync(list);

            Count++;
            //
            if (this.BufferChanged == null)
                return;
            this.BufferChanged(this, new NotifyBufferChangedEventArgs<TDb>()
            {
                Action = NotifyBufferChangedAction.Add,
                EndingID = NewestID,
                Count = 1,
                Items = new TDb[] { db }, //仅提示数据类型
                BufferCount = Count,
                BufferNewestID = NewestID
            });

        }

        public void AddRange(IEnumerable<TDb> dbs)
        {
            // Follows the same rules as the mapped AddRange: empty input does nothing, and dbs is
            // enumerated several times.
            bool isempty = dbs.Count() == 0;
            if (isempty)
                return;

            var list = new List<string>();
            foreach (var db in dbs)
            {
                db.ID = dbTable.FreeID;
                var sql = SQLiteHelper.GetInsertCommandText(db);
                list.Add(sql);
            }
            sqliteHelper.QueryTranAsync(list);

            Count = Count + dbs.Count();

            if (this.BufferChanged == null)
                return;
            this.BufferChanged(this, new NotifyBufferChangedEventArgs<TDb>()
            {
                Action = NotifyBufferChangedAction.Add,
                EndingID = NewestID,
                Count = dbs.Count(),
                Items = dbs,  //仅提示数据类型
                BufferCount = Count,
                BufferNewestID = NewestID
            });
        }


        public void Reset()
        {
            var list = new List<string>();
            var sql = "DELETE FROM " + dbTable.TableName;
            list.Add(sql);
            sqliteHelper.QueryTranAsync(list);

            Count = 0;

            BufferChanged?.Invoke(this, new NotifyBufferChangedEventArgs<TDb>()
            {
                Action = NotifyBufferChangedAction.Reset,
                EndingID = -1,
                Count = 0,
                BufferCount = Count,
                BufferNewestID = NewestID
            });
        }

        public async void GetRecord(Int32 last_id, Int32 count, AsyncCBHandler asyncCB, object asyncContext)
        {
            if (Count == 0)
            {
                asyncCB(asyncContext, new IService.GetRecordReponse<TDb>() { LastID = 0, Items = null });
                return;
            }

            await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var rsp = new IService.GetRecordReponse<TDb>();
                int first = Math.Max(0, last_id - count + 1);
                // Uses the same positional LIMIT window as the mapped variant, and the rows go to
                // the callback without conversion.
                List<TDb> dbs = dbTable.Find(string.Format("ORDER BY ID LIMIT {0},{1}", first, last_id - first + 1));
                rsp.LastID = last_id;
                rsp.Items = dbs;
                asyncCB(asyncContext, rsp);
            });
        }

        /// <summary>
        /// 获取最新count条记录
        /// </summary>
        public void GetRecord(Int32 count, AsyncCBHandler asyncCB, object asyncContext)
        {
            GetRecord(NewestID, count, asyncCB, asyncContext);
        }
    }
}
