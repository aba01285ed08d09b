/*
 * Typed table wrapper: the constructor derives the table name and CREATE TABLE text from T, and
 * every later operation builds SQL text from T's properties and runs it on the shared helper. Init
 * must run before Create, Add, Update, AddRange or any query, because they all use the helper
 * field that Init sets.
 */
using System.Collections.Generic;

namespace SQLite
{
    /// <summary>
    /// 自动生成命令的表模型
    /// </summary>
    public class DBTable<T> : IDBTable where T: new()
    {
        //变量
        //tablename ddl
        //readonly
        public string TableName { get; private set; }
        private string ddl;
        ///ID的起始位置，每调用一次加一
        private long freeID = 0;
        /// <summary>
        /// Reading FreeID returns the current value and then increments it, so each read hands out
        /// a new ID. With freeID at 5, a read yields 5 and leaves 6. SQLiteDbContext.Load reseeds
        /// it through the setter.
        /// </summary>
        public long FreeID { get { return freeID++; } set { freeID = value;} }

        //方法实现
        //***readonly comm data
        public string DDL { get { return ddl; } }
        public SQLiteHelper sqliteHelper;

        //***interface
        public DBTable()
        {
            TableName = SQLiteHelper.GetTableName(typeof(T));
            ddl = SQLiteHelper.GetCreateTableCommandText(typeof(T));
        }

        public void Init(SQLiteHelper sQLiteHelper)
        {
            this.sqliteHelper = sQLiteHelper;
        }
        public void Create()
        {
            sqliteHelper.ExecuteNonQuery(ddl);
        }
        public void Add(T t)
        {
            string command = SQLiteHelper.GetInsertCommandText(t);
            sqliteHelper.ExecuteNonQuery(command);
        }
        public void Update(T t, string condition)
        {
            string command = SQLiteHelper.GetUpdateCommandText(t, condition);
            sqliteHelper.ExecuteNonQuery(command);
        }
        public bool AddRange(IEnumerable<T> array)
        {
            List<string> queryList = new List<string>();
            foreach (var t in array)
            {
                queryList.Add(SQLiteHelper.GetInsertCommandText(t));
            }
            return sqliteHelper.QueryTran(queryList);
        }
        public List<T> Find(string condition)
        {
            // The condition is appended verbatim after the table name, so it must carry its own
            // keyword, such as "WHERE ID = 3" or "LIMIT 5".
            string order = $"SELECT * FROM {TableName}";
            if (!string.IsNullOrEmpty(condition))
                order = $"{order} {condition}";
            System.Data.DataTable dataTable = sqliteHelper.ExecuteReader(order);
            var vs = SQLiteHelper.ToObjs<T>(dataTable);
            return vs;
        }
        public List<T> Last(int count)
        {
            // Uses the "LIMIT offset,count" form, with the offset computed as row count minus
            // count. With 10 rows and count 3 this becomes LIMIT 7,3: the last three rows in the
            // order SQLite returns them.
            return Find(string.Format("LIMIT (SELECT COUNT()-{0} FROM {1}),{2}", count, TableName, count));
        }
        public List<T> First(int count)
        {
            return Find(string.Format("LIMIT {0}", count));
        }
        public void Remove()
        {

        }
    }
}
