/*
 * Base class for a database definition. A derived class exposes its tables as properties; the
 * constructor collects them by reflection and binds them to one SQLiteHelper pointed at DBPath.
 * Init then either creates the file and its tables, or checks each stored table definition against
 * the generated one. It recreates missing or mismatched tables and finally seeds each table's
 * FreeID from its stored IDs.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Data.SQLite;

namespace SQLite
{
    public abstract class SQLiteDbContext
    {
        public string DBPath { get; private set; } = "test.sqlite3";
        public SQLiteHelper sqliteHelper { get; private set; }

        string ConnectionString
        {
            get
            {
                //ConnectionString:"Data Source=test.sqlite3;Version=3;"
                return $"Data Source={DBPath};Version=3;";
            }
        }

        public List<IDBTable> DbSet = new List<IDBTable>();

        public SQLiteDbContext(string dbPath)
        {
            DBPath = dbPath; //数据库存储位置，使用前应该确保该位置路径存在，且已经声明写入权限
            Constructor();
        }

        private void Constructor()
        {
            sqliteHelper = new SQLiteHelper();
            sqliteHelper.ConnectionString = ConnectionString;
            var dbt = this.GetType();
            var pis = dbt.GetProperties();
            // Only properties whose type implements IDBTable are collected. Their values are read
            // here, so each property must already hold its table instance when this base
            // constructor runs, for example through a property initializer.
            foreach (var pi in pis)
            {
                if(typeof(IDBTable).IsAssignableFrom(pi.PropertyType))
                {
                    DbSet.Add(pi.GetValue(this) as IDBTable);
                }
            }
            foreach (var item in DbSet)
            {
                item.Init(sqliteHelper);
            }
        }

        public void SetDBPath(string dbPath)
        {
            DBPath = dbPath;
            // All tables share this one helper instance, so updating its connection string
            // redirects every table to the new file at once.
            sqliteHelper.ConnectionString = ConnectionString;
        }

        private void Build()
        {
            //创建目录
            string directoryName = System.IO.Path.GetDirectoryName(DBPath);
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
                Directory.CreateDirectory(directoryName);

            // SQLiteConnection.CreateFile writes a new empty database file at the path; the tables
            // are then created one by one from their DDL.
            SQLiteConnection.CreateFile(DBPath);
            foreach (var item in DbSet)
                item.Create();
        }

        private void Rebuild()
        {
            if (!System.IO.File.Exists(DBPath))
            {
                Build();
            }
            else
            {
                // The existing file is deleted before Build, so all stored data is discarded.
                System.IO.File.Delete(DBPath);
                Build();
            }
        }

        private void Load()
        {
            foreach (var item in DbSet)
            {
                item.FreeID = LoadID(item.TableName);
            }
        }

        private long LoadID(string tablename)
        {
            // Assumes every table has an ID column. On an empty table MAX returns NULL, which
            // arrives as DBNull, so the next free ID is 0. Otherwise it is the maximum plus one: a
            // stored maximum of 41 gives 42.
            string query = "SELECT MAX(ID) FROM " + tablename;
            object obj = sqliteHelper.ExecuteScalar(query);
            if(obj is DBNull)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt64(obj) + 1;
            }
        }

        /// <summary>
        /// 返回是否读取，否则新建创建
        /// </summary>
        public bool Init()
        {
            if (!System.IO.File.Exists(DBPath))
            {
                // A missing file is built from scratch and reported as false. FreeID keeps its
                // initial 0, which matches the freshly created empty tables.
                Build();
                return false;
            }
            else
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (var item in DbSet)
                {
                    // Dictionary.Add throws if two tables share a name.
                    dic.Add(item.TableName, item.DDL);
                }
                bool result = sqliteHelper.IsTableValid(dic, out Dictionary<string, SQLiteHelper.IsTableValidResult> results);
                if(!result)
                {
                    if(results.Any(kv => kv.Value == SQLiteHelper.IsTableValidResult.FormatErr))
                    {
                        // Dropping a mismatched table loses its rows, so the whole file is first
                        // copied to a sibling whose name carries a timestamp suffix.
                        System.IO.File.Copy(DBPath, $"{DBPath}.{DateTime.Now:yyyyMMddHHmmss}.bk");
                    }

                    foreach (var kv in results)
                    {
                        switch (kv.Value)
                        {
                            case SQLiteHelper.IsTableValidResult.NotHere:
                                    //如果表格缺失，则直接新建
                                    sqliteHelper.ExecuteNonQuery(dic[kv.Key]);
                                break;
                            case SQLiteHelper.IsTableValidResult.FormatErr:
                                    //如果表格格式错误，则删除
                                    sqliteHelper.ExecuteNonQuery("DROP TABLE " + kv.Key);
                                    sqliteHelper.ExecuteNonQuery(dic[kv.Key]);
                                break;
                        }
                    }
                }
                Load();
                // True only when every table already matched. A database that needed repair
                // returns false but has still been repaired and loaded.
                return result;
            }
        }

        /// <summary>
        /// Behaves like Init for a missing file. For an existing file a mismatch is only reported:
        /// nothing is created or dropped, and FreeID is not reloaded.
        /// </summary>
        public bool InitNoBuild()
        {
            if (!System.IO.File.Exists(DBPath))
            {
                Build();
                return false;
            }
            else
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (var item in DbSet)
                {
                    dic.Add(item.TableName, item.DDL);
                }
                if (sqliteHelper.IsTableValid(dic))
                {
                    Load();
                    return true;
                }else
                {
                    return false;
                }
            }
        }
    }
}
