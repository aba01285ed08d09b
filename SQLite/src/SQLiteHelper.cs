/*
 * Maps plain C# classes to SQLite tables by reflection and runs SQL text against the database.
 * Static members turn a type into a table name and CREATE TABLE text, and an object into INSERT or
 * UPDATE text. They use the FieldTypeInfo list to pick each column's SQL type and to convert
 * values in both directions. ToObjs goes the other way, filling new objects from a DataTable by
 * column name. Instance members open a fresh connection per call, run single statements or
 * transactional batches (optionally queued until ReleaseQueryTran), and compare the tables
 * recorded in sqlite_master with expected DDL.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SQLite
{
    public class SQLiteHelper
    {
        /// <summary>
        /// One supported property type. FieldType is the SQL type written into CREATE TABLE, and
        /// PtoS turns a property value into the literal placed in INSERT or UPDATE text. StoP turns
        /// a value read from a DataRow back into something assignable to the property.
        /// </summary>
        public class SQLiteFieldTypeInfo
        {
            public string FieldType { get; set; }
            public Type PropertyType { get; set; }
            /// <summary>
            /// Plain ToString, used as the text conversion by the int, Int64 and bool entries.
            /// </summary>
            public static string DefaultToS(object obj)
            {
                return obj.ToString();
            }
            public static object DefaultToP(object obj)
            {
                return obj;
            }
            public Func<object, string> PtoS { get; set; } = DefaultToS;
            public Func<object, object> StoP { get; set; } = DefaultToP;
            public SQLiteFieldTypeInfo(string fieldtype, Type propertytype)
            {
                FieldType = fieldtype;
                PropertyType = propertytype;
            }
            public SQLiteFieldTypeInfo(string fieldtype, Type propertytype, Func<object, string> ptos, Func<object, object> stop)
            {
                FieldType = fieldtype;
                PropertyType = propertytype;
                PtoS = ptos;
                StoP = stop;
            }
        }

        /// <summary>
        /// Lookups elsewhere match on the exact PropertyType. Every non-ignored property of a
        /// mapped class must have its type listed here; otherwise Find returns null and the
        /// dereference that follows throws.
        /// </summary>
        public static List<SQLiteFieldTypeInfo> FieldTypeInfo { get; set; }
        static private NLog.Logger logger;
        static SQLiteHelper()
        {
            logger = LogManager.GetCurrentClassLogger();
            FieldTypeInfo = new List<SQLiteFieldTypeInfo>
            {
                new SQLiteFieldTypeInfo("INTEGER", typeof(int), SQLiteFieldTypeInfo.DefaultToS, (obj)=>Convert.ToInt32(obj)),
                new SQLiteFieldTypeInfo("INTEGER", typeof(Int64)),
                new SQLiteFieldTypeInfo("BOOLEAN", typeof(bool)),
                new SQLiteFieldTypeInfo("DOUBLE", typeof(double), (obj)=>((double)obj).ToStringOfSQLiteFieldType(), (obj)=>{ if(obj == DBNull.Value) return double.NaN; else return obj; }),
                new SQLiteFieldTypeInfo("TEXT", typeof(string), (obj)=>((string)obj).ToStringOfSQLiteFieldType(), (obj)=>{ if(obj == DBNull.Value) return null; else return obj; } ),
                new SQLiteFieldTypeInfo("DATETIME", typeof(DateTime), (obj)=>((DateTime)obj).ToStringOfSQLiteFieldType(), SQLiteFieldTypeInfo.DefaultToP  ),
            };
        }

        /// <summary>
        /// 查找支持的sql数据格式描述串
        /// </summary> 
        public static SQLiteFieldTypeInfo GetFieldTypeInfo(string fieldtype)
        {
            var query = from fti in FieldTypeInfo
                        where fti.FieldType == fieldtype
                        select fti;
            // Returns the first entry with that SQL type name, or null when none matches.
            // "INTEGER" yields the int entry because it is listed before Int64.
            if (query.Count() > 0)
            {
                SQLiteFieldTypeInfo sqliteFieldTypeInfo = query.First();
                return sqliteFieldTypeInfo;
            }
            else
            {
                return null;
            }
        }

        //生成语句
        /// <summary>
        /// 根据表类型获取表格名
        /// </summary>
        public static string GetTableName(Type type)
        {
            // A TableAttribute name overrides the class name; without one, a class named User maps
            // to table User.
            var attrs = type.GetCustomAttributes(typeof(TableAttribute), false);
            if (attrs.Count() > 0)
            {
                TableAttribute tableAttribute = (TableAttribute)attrs.First();
                return tableAttribute.Name;
            }
            else
            {
                return type.Name;
            }
        }

        /// <summary>
        /// Pairs a column's generated text with its sort key, so columns can be reordered after all
        /// properties have been visited.
        /// </summary>
        class FieldTextIndex
        {
            public int index = 0;
            public string fieldtext = "";
        }

        /// <summary>
        /// 获取表定义 create table 语句后面括号的内容，如 userid INTEGER PRIMARY KEY,name text
        /// </summary>
        private static string GetCreateTableCommandText_fieldText(Type type)
        {
            string fieldText = "";
            List<FieldTextIndex> ftiList = new List<FieldTextIndex>();
            //获取属性，依次造字段声明
            var pis = type.GetProperties();
            foreach (var propertyInfo in pis)
            {
                //判断是否需要忽略
                if (propertyInfo.GetCustomAttributes(typeof(IgnoreAttribute), false).Count() > 0)
                {
                    continue;
                }
                var fieldTextIndex = new FieldTextIndex();
                ftiList.Add(fieldTextIndex);
                PropertyIndexAttribute propertyIndexAttribute = propertyInfo.GetCustomAttribute(typeof(PropertyIndexAttribute)) as PropertyIndexAttribute;
                // Properties without PropertyIndexAttribute keep index 0 and therefore sort ahead
                // of any property with a positive index.
                if (propertyIndexAttribute != null)
                    fieldTextIndex.index = propertyIndexAttribute.Index;
                //获取属性类型
                //转换到相应的sql格式描述
                SQLiteFieldTypeInfo sqliteFieldTypeInfo = FieldTypeInfo.Find(fti => (fti.PropertyType == propertyInfo.PropertyType));
                //建立属性的域描述
                string propertyText = "";
                propertyText += $"{propertyInfo.Name} {sqliteFieldTypeInfo.FieldType}";
                //有无KeyAttribute（可以用列表表示key列）
                var keys = propertyInfo.GetCustomAttributes(typeof(KeyAttribute), false);
                // Each column is written as "name type", plus " PRIMARY KEY" when KeyAttribute is
                // present; [Key] int ID becomes "ID INTEGER PRIMARY KEY".
                if (keys.Count() > 0)
                    propertyText += $" PRIMARY KEY";
                fieldTextIndex.fieldtext = propertyText;
            }
            // The INSERT builder sorts by the same index. Because the INSERT text lists no column
            // names, this shared ordering is what makes each value land in its matching column.
            ftiList.Sort((fieldTextIndex0, fieldTextIndex1) => {
                if (fieldTextIndex0.index < fieldTextIndex1.index)
                    return -1;
                else if (fieldTextIndex0.index > fieldTextIndex1.index)
                    return 1;
                else
                    return 0;
                });
            // Columns are joined with bare commas and no spaces. This exact text is stored in
            // sqlite_master, and IsTableValid first compares by string equality, so any change in
            // format sends existing tables to the parsed comparison.
            for (int i = 0; i < ftiList.Count(); i++)
            {
                var ft = ftiList[i];
                if (i != 0)
                    fieldText += $",";
                fieldText += ft.fieldtext;
            }
            return fieldText;
        }

        /// <summary>
        /// 根据表类型生成对应表格的创建表sql语句
        /// </summary>
        public static string GetCreateTableCommandText(Type type)
        {
            //获取表名
            string tableName = GetTableName(type);
            //获取字段描述
            string fieldText = GetCreateTableCommandText_fieldText(type);
            //生成语句
            string command = $"CREATE TABLE {tableName} ({fieldText})";
            // For a class User with [Key] int ID and string Name at index 1, this gives "CREATE
            // TABLE User (ID INTEGER PRIMARY KEY,Name TEXT)".
            return command;
        }


        private static string GetInsertCommandText_fieldText(object cell)
        {
            var type = cell.GetType();
            string fieldText = "";
            List<FieldTextIndex> ftiList = new List<FieldTextIndex>();
            //获取属性，依次造字段声明
            var pis = type.GetProperties();
            foreach (var propertyInfo in pis)
            {
                //判断是否需要忽略
                if (propertyInfo.GetCustomAttributes(typeof(IgnoreAttribute), false).Count() > 0)
                {
                    continue;
                }
                var fieldTextIndex = new FieldTextIndex();
                ftiList.Add(fieldTextIndex);

                PropertyIndexAttribute propertyIndexAttribute = propertyInfo.GetCustomAttribute(typeof(PropertyIndexAttribute)) as PropertyIndexAttribute;
                if (propertyIndexAttribute != null)
                    fieldTextIndex.index = propertyIndexAttribute.Index;
                // Each value becomes an SQL literal through its type's PtoS; the double, string
                // and DateTime entries delegate to ToStringOfSQLiteFieldType.
                object value = propertyInfo.GetValue(cell);
                //获取属性类型
                //转换到相应的sql格式描述
                SQLiteFieldTypeInfo sqliteFieldTypeInfo = FieldTypeInfo.Find(fti => (fti.PropertyType == propertyInfo.PropertyType));
                //建立属性的域描述
                fieldTextIndex.fieldtext = sqliteFieldTypeInfo.PtoS(value);
            }
            ftiList.Sort((fieldTextIndex0, fieldTextIndex1) => {
                if (fieldTextIndex0.index < fieldTextIndex1.index)
                    return -1;
                else if(fieldTextIndex0.index > fieldTextIndex1.index)
                    return 1;
                else
                    return 0;
                });
            for (int i = 0; i < ftiList.Count(); i++)
            {
                var ft = ftiList[i];
                if (i != 0)
                    fieldText += $",";
                fieldText += ft.fieldtext;
            }
            return fieldText;
        }

        /// <summary>
        /// 根据表格的数据对象生成对应表格的插入数据的sql语句
        /// </summary>
        public static string GetInsertCommandText(object cell)
        {
            Type type = cell.GetType();
            //获取表名
            string tableName = GetTableName(type);
            //获取字段实际表述
            string fieldText = GetInsertCommandText_fieldText(cell);
            //生成语句
            string command = $"INSERT INTO {tableName} VALUES({fieldText})";
            // No column list is given, so values bind by position and must follow the same
            // property order as the CREATE TABLE text.
            return command;
        }

        private static string GetUpdateCommandText_fieldText(object cell)
        {
            var type = cell.GetType();
            var tableName = GetTableName(type);
            string fieldText = "";
            //获取属性，依次造字段声明
            var pis = type.GetProperties();
            foreach (var propertyInfo in pis)
            {
                //判断是否需要忽略
                if (propertyInfo.GetCustomAttributes(typeof(IgnoreAttribute), false).Count() > 0)
                {
                    continue;
                }
                // Assignments name their columns, so unlike INSERT no sorting is needed; a comma
                // is placed before every assignment except the first.
                if (fieldText != "")
                {
                    fieldText += ",";
                }
                object value = propertyInfo.GetValue(cell);
                //获取属性类型
                //转换到相应的sql格式描述
                SQLiteFieldTypeInfo sqliteFieldTypeInfo = FieldTypeInfo.Find(fti => (fti.PropertyType == propertyInfo.PropertyType));
                //建立属性的域描述
                fieldText += $"{propertyInfo.Name} = {sqliteFieldTypeInfo.PtoS(value)}";
            }
            return fieldText;
        }

        /// <summary>
        /// 根据表格的数据对象和条件语句生成对应行的对应表格的修改数据的sql语句
        /// </summary>
        public static string GetUpdateCommandText(object cell, string condition)
        {
            var type = cell.GetType();
            var tableName = GetTableName(type);
            var fieldText = GetUpdateCommandText_fieldText(cell);
            //生成语句
            string order = $"UPDATE {tableName} SET {fieldText}";
            // Every non-ignored column, key included, is assigned. The condition is appended
            // verbatim and must include WHERE, as in "WHERE ID = 3"; an empty condition updates
            // every row.
            if (!string.IsNullOrEmpty(condition))
                order = $"{order} {condition}";
            return order;
        }

        //数据读取
        /// <summary>
        /// 从DataTable读取到自定义的结构列表
        /// </summary>
        /// <typeparam name="T">要生成列表T需要保证和DataTable的结构一致</typeparam>
        /// <param name="dataTable">含有每一列信息的表格</param>
        /// <returns></returns>
        public static List<T> ToObjs<T>(DataTable dataTable) where T:new()
        {
            List<T> result = new List<T>();
            foreach (DataRow dataRow in dataTable.Rows)
            {
                result.Add(ToObj<T>(dataRow));
            }
            return result;
        }

        /// <summary>
        /// 从DataTable单行读取到对象
        /// </summary>
        private static void SetObj(object t, DataRow dataRow)
        {
            var type = t.GetType();
            var pis = type.GetProperties();
            foreach (var propertyInfo in pis)
            {
                //判断是否需要忽略
                if (propertyInfo.GetCustomAttributes(typeof(IgnoreAttribute), false).Count() > 0)
                {
                    continue;
                }
                var ptype = propertyInfo.PropertyType;
                SQLiteFieldTypeInfo sqliteFieldTypeInfo = FieldTypeInfo.Find(fti => fti.PropertyType == ptype);
                // Columns are found by property name, so the DataTable must contain a column for
                // every non-ignored property; the DataRow indexer throws when one is missing.
                object value = dataRow[propertyInfo.Name];
                // StoP adapts the stored value before reflection assigns it, for example Int64 to
                // int, or DBNull to NaN or null.
                var sqlValue = sqliteFieldTypeInfo.StoP(value);
                propertyInfo.SetValue(t, sqlValue);
            }
        }

        /// <summary>
        /// 从DataTable单行读取到对象
        /// </summary>
        /// <typeparam name="T">要生成列表类型T需要保证和DataTable的结构一致，返回对象T和DataRow一样的结构</typeparam>
        public static T ToObj<T>(DataRow dataRow) where T : new()
        {
            T t = new T();
            SetObj(t, dataRow);
            return t;
        }

        //数据库方法
        /// <summary>
        /// C#中操作SQLite的四部曲为: 
        /// 1 连接(connection)
        /// 2 构造命令(command)
        /// 3 使用指令(execute)
        /// 4 关闭连接(close)。
        /// 
        /// SQLite C# 中的字段类型包括以下:⑴BLOB正如其名表示大量的位顺序，用二进制方式来保存二元对象，如图片音乐等，基本不存储任何变量。
        /// ⑵BOOLEAN通常保存1-byte的字段值1代表TRUE,0代表FALSE。
        /// ⑶DATE用来存储时间和日期。
        /// ⑷DATETIME用来保存日期和时间（精度5s）。
        /// ⑸INTEGER保存一个整数类型。
        /// ⑹VARCHAR常用的字符类型
        /// </summary>
        public DataTable ExecuteReader(string sql)
        {
            DataTable dataTable = null;
            // Each call opens and disposes its own connection from ConnectionString, so no
            // connection state carries over between calls.
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString)) //SQLiteConnection
            {
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    //步骤1 连接(connection)
                    conn.Open();
                    //步骤2 构造命令(command)
                    cmd.CommandText = sql;
                    //步骤3 使用指令(execute)
                    //返回一个结果集
                    SQLiteDataAdapter dAdapter = new SQLiteDataAdapter(cmd);
                    dataTable = new DataTable();
                    // Fill loads the whole result set into memory before the connection closes.
                    dAdapter.Fill(dataTable);
                    //步骤4 关闭连接(close)
                    conn.Close();
                }
            }
            return dataTable;
        }

        /// <summary>
        /// 执行不带结果集的命令
        /// </summary>
        public void ExecuteNonQuery(string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    //步骤1 连接(connection)
                    conn.Open();
                    //步骤2 构造命令(command)
                    cmd.CommandText = sql;
                    //步骤3 使用指令(execute)
                    cmd.ExecuteNonQuery();//不带结果集的查询
                    //步骤4 关闭连接(close)
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row, such as a MAX(ID) value; an SQL NULL comes
        /// back as DBNull, which LoadID checks for.
        /// </summary>
        public object ExecuteScalar(string sql)
        {
            object obj = null;
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    //步骤1 连接(connection)
                    conn.Open();
                    //步骤2 构造命令(command)
                    cmd.CommandText = sql;
                    //步骤3 使用指令(execute)
                    obj = cmd.ExecuteScalar();
                    //步骤4 关闭连接(close)
                    conn.Close();
                }
            }
            return obj;
        }

        /// <summary>
        /// 已测试，执行多句查询
        /// </summary>
        public bool QueryTran(IEnumerable<string> queryList)
        {
            // While holding is on, queries are only queued and reported as successful; they run
            // later in ReleaseQueryTran.
            if(isHoldQueryTran)
            {
                //抓取查询
                holdQueryList.AddRange(queryList);
                return true;
            }
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    //步骤1 连接(connection)
                    conn.Open();
                    //声明SQLiteTransaction对象
                    SQLiteTransaction tx = conn.BeginTransaction();
                    // All queries share one transaction, so a failure in any of them rolls back
                    // the ones already run.
                    bool result = false;
                    try
                    {
                        foreach (var query in queryList)
                        {
                            //步骤2 构造命令(command)
                            cmd.CommandText = query;
                            //步骤3 使用指令(execute)
                            //不带结果集的查询
                            cmd.ExecuteNonQuery();
                        }
                        tx.Commit();
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        tx.Rollback();
                        result = false;
                        // The failing batch is logged as JSON and the exception is rethrown, so
                        // callers see the exception rather than a false result.
                        logger.Error(ex, JsonConvert.SerializeObject(queryList));
                        throw ex;
                    }
                    finally
                    {
                        //步骤4 关闭连接(close)
                        conn.Close();
                    }
                    return result;
                }
            }
        }

        public void QueryTranAsync(IEnumerable<string> queryList)
        {
            // The Task is started on StepByStepTaskScheduler.Current and is not returned, so the
            // caller cannot await it or observe its exceptions.
            new Task(obj => {
                var list = obj as IEnumerable<string>;
                QueryTran(list);
            }, queryList).Start(StepByStepTaskScheduler.Current);
        }

        List<string> holdQueryList = new List<string>();
        bool isHoldQueryTran = false;
        /// <summary>
        /// Call before a series of QueryTran calls to gather them into one transaction.
        /// ReleaseQueryTran must follow, or every later QueryTran stays queued.
        /// </summary>
        public void HoldQueryTran()
        {
            isHoldQueryTran = true;
        }
        public bool ReleaseQueryTran()
        {
            if(holdQueryList.Count() > 0)
            {
                using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        //步骤1 连接(connection)
                        conn.Open();
                        //声明SQLiteTransaction对象
                        SQLiteTransaction tx = conn.BeginTransaction();
                        bool result = false;
                        try
                        {
                            foreach (var query in holdQueryList)
                            {
                                //步骤2 构造命令(command)
                                cmd.CommandText = query;
                                //步骤3 使用指令(execute)
                                //不带结果集的查询
                                cmd.ExecuteNonQuery();
                            }
                            tx.Commit();
                            result = true;
                        }
                        catch (Exception ex)
                        {
                            tx.Rollback();
                            result = false;
                            throw ex;
                        }
                        finally
                        {
                            // The queue is emptied and holding turned off whether or not the
                            // commit succeeded, so a failed batch is discarded rather than kept
                            // for another try.
                            holdQueryList.Clear();
                            conn.Close();
                            isHoldQueryTran = false;
                        }
                        return result;
                    }
                }
            }
            else
            {
                // With nothing queued, only the holding flag is reset and true is returned.
                isHoldQueryTran = false;
            }
            return true;
        }

        /// <summary>
        /// Must be set before any execute method runs; SQLiteDbContext sets it from DBPath.
        /// </summary>
        public string ConnectionString;

        /// <summary>
        /// Holds the message of the most recent failure from IsTableValid or GetTableInfoFromDDL;
        /// later calls overwrite it and nothing clears it.
        /// </summary>
        public string ErrorMsg { get; set; }

        public bool IsTableValid(Dictionary<string, string> DDLs)
        {
            // sqlite_master keeps the CREATE TABLE text of each table, and that text is compared
            // with the expected DDL as plain strings first.
            var dt = ExecuteReader("SELECT name,sql FROM sqlite_master WHERE type = 'table'");
            bool result = true;
            foreach (var item in DDLs)
            {
                string tablename = item.Key;
                string ddl = item.Value;
                var sqlQuery = from r in dt.AsEnumerable() where (string)r["name"] == tablename select r["sql"];
                if (sqlQuery.Count() == 0)
                {
                    // A missing table ends the check at once with false, without setting ErrorMsg.
                    result = false;
                    break;
                }
                string sql = (string)sqlQuery.First();
                if (sql != ddl)
                {
                    // When the texts differ, both statements are parsed and their table infos
                    // compared with SQLiteTableInfo.Equals; a parse failure or inequality stops
                    // the check at that table.
                    if (!GetTableInfoFromDDL(sql, out SQLiteTableInfo tableInfo0))
                    {
                        ErrorMsg = "sqlite_master 找到 name = '" + tablename + "' 的 sql 不能解析";
                        result = false;
                        break;
                    }
                    if (!GetTableInfoFromDDL(ddl, out SQLiteTableInfo tableInfo1))
                    {
                        ErrorMsg = "程序中 name = '" + tablename + "' 的 sql 不能解析";
                        result = false;
                        break;
                    }
                    if (!tableInfo0.Equals(tableInfo1))
                    {
                        ErrorMsg = "sqlite_master 找到 name = '" + tablename + "' 的 sql 不符合要求, " + tableInfo0.ErrorMsg;
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        public enum IsTableValidResult
        {
            OK,
            NotHere,
            FormatErr,
        }

        public bool IsTableValid(Dictionary<string, string> DDLs, out Dictionary<string, IsTableValidResult> results)
        {
            // Unlike the overload above, this one checks and classifies every table, so the caller
            // can repair each one separately; ErrorMsg ends up describing only the last problem
            // found.
            results = new Dictionary<string, IsTableValidResult>();
            var dt = ExecuteReader("SELECT name,sql FROM sqlite_master WHERE type = 'table'");
            foreach (var item in DDLs)
            {
                string tablename = item.Key;
                string ddl = item.Value;
                var sqlQuery = from r in dt.AsEnumerable() where (string)r["name"] == tablename select r["sql"];
                if (sqlQuery.Count() == 0)
                {
                    ErrorMsg = "sqlite_master 不能找到 name = '" + tablename + "' 的 sql";
                    results.Add(tablename, IsTableValidResult.NotHere);
                    continue;
                }
                string sql = (string)sqlQuery.First();
                if (sql == ddl)
                {
                    results.Add(tablename, IsTableValidResult.OK);
                }
                else if (!GetTableInfoFromDDL(sql, out SQLiteTableInfo tableInfo0))
                {
                    ErrorMsg = "sqlite_master 找到 name = '" + tablename + "' 的 sql 不能解析";
                    results.Add(tablename, IsTableValidResult.FormatErr);
                }
                else if (!GetTableInfoFromDDL(ddl, out SQLiteTableInfo tableInfo1))
                {
                    ErrorMsg = "程序中 name = '" + tablename + "' 的 sql 不能解析";
                    results.Add(tablename, IsTableValidResult.FormatErr);
                }
                else if (!tableInfo0.Equals(tableInfo1))
                {
                    ErrorMsg = "sqlite_master 找到 name = '" + tablename + "' 的 sql 不符合要求, " + tableInfo0.ErrorMsg;
                    results.Add(tablename, IsTableValidResult.FormatErr);
                }
                else
                    results.Add(tablename, IsTableValidResult.OK);
            }
            // True only when each entry is OK; with no DDLs given, All returns true.
            bool result = results.All(kv => kv.Value == IsTableValidResult.OK);
            return result;
        }

        /// <summary>
        /// 从DDL字符串中获取TableInfo
        /// </summary>
        public bool GetTableInfoFromDDL(string DDL, out SQLiteTableInfo tableInfo)
        {
            tableInfo = null;
            Regex PRIMARY_KEYregex = new Regex("PRIMARY KEY");
            //1:xsTable、2:其他列
            Regex colregex = new Regex(@"CREATE TABLE\s+(\w+)\s+\((.+)\)");
            var match = colregex.Match(DDL);
            if (!match.Success)
            {
                ErrorMsg = @"不能匹配 CREATE TABLE 的格式";
                return false;
            }
            tableInfo = new SQLiteTableInfo();
            tableInfo.Name = match.Groups[1].Value;
            var str = match.Groups[2].Value;
            // Columns are split on commas, and each column on single spaces into name and type.
            // "ID INTEGER PRIMARY KEY" gives name ID and type INTEGER, with IsKey set because
            // PRIMARY KEY appears somewhere in that text.
            var strs = str.Split(',');
            foreach (var sts in strs)
            {
                var fieldInfo = new SQLiteFieldInfo();
                var sts0 = sts.Trim();
                var sps = sts0.Split(' ');
                // A column with fewer than two tokens fails the parse and leaves tableInfo partly
                // filled.
                if (sps.Length < 2)
                {
                    ErrorMsg = sts0 + " 格式出错";
                    return false;
                }
                fieldInfo.Name = sps[0];
                fieldInfo.Type = sps[1];
                if (PRIMARY_KEYregex.IsMatch(sts0))
                    fieldInfo.IsKey = true;
                tableInfo.FieldInfos.Add(fieldInfo);
            }
            return true;
        }
    }
}
