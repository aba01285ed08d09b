/*
 * Tests the SQLite table layer. Two record classes map to the same table, Row, with different
 * columns, and each is held by a small SQLiteDbContext. One test checks table creation, ignored
 * columns, writes under a decimal-comma culture, FreeID and reading back after reopening. The
 * other checks that opening the file with a changed column set makes a backup and starts an empty
 * table. TempDir gives every test across these files its own fresh folder.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using SQLite;
using Xunit;

namespace LANROTEC.Tests
{
    [Table("Row")]
    public class Db_Row
    {
        /// <summary>
        /// PropertyIndex gives each stored column a position, and Ignore keeps NotStored out of the
        /// table's DDL.
        /// </summary>
        [Key]
        [PropertyIndex(0)]
        public long ID { get; set; }
        [PropertyIndex(1)]
        public DateTime Time { get; set; }
        [PropertyIndex(2)]
        public double Value { get; set; }
        [PropertyIndex(3)]
        public string Name { get; set; }
        [Ignore]
        public int NotStored { get; set; }
    }

    [Table("Row")]
    public class Db_RowV2
    {
        /// <summary>
        /// Same table name but different columns, so opening an existing Row table with this class
        /// goes down the changed-schema path.
        /// </summary>
        [Key]
        public long ID { get; set; }
        public bool Flag { get; set; }
    }

    public class RowDb : SQLiteDbContext
    {
        public DBTable<Db_Row> TbRow { get; } = new DBTable<Db_Row>();
        public RowDb(string path) : base(path) { }
    }

    public class RowDbV2 : SQLiteDbContext
    {
        public DBTable<Db_RowV2> TbRow { get; } = new DBTable<Db_RowV2>();
        public RowDbV2(string path) : base(path) { }
    }

    public class SQLiteTests
    {
        public static string TempDir()
        {
            // A new GUID on every call keeps the test folders apart.
            string dir = Path.Combine(Path.GetTempPath(), "lanrotec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void InitCreatesTables_AddedRowsReadBack()
        {
            // The db subfolder is not created here, so Init runs while the folder in path is
            // missing.
            string path = Path.Combine(TempDir(), "db", "data.sqlite3");
            var db = new RowDb(path);
            // Init answers false on a new table, and true on reopening a matching one.
            Assert.False(db.Init());
            Assert.DoesNotContain("NotStored", db.TbRow.DDL);

            //a locale with a decimal comma writes the same numbers
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 1.5 formats as 1,5; the rows must still read back as 1.5 and 2.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                db.TbRow.Add(new Db_Row { ID = db.TbRow.FreeID, Time = DateTime.Now, Value = 1.5, Name = "a", NotStored = 7 });
                db.TbRow.AddRange(new[] { new Db_Row { ID = db.TbRow.FreeID, Value = 2.5, Name = "b" } });
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            var reopened = new RowDb(path);
            Assert.True(reopened.Init());
            // Two rows with ids 0 and 1 leave FreeID at 2.
            Assert.Equal(2, reopened.TbRow.FreeID);
            var rows = reopened.TbRow.Find(null);
            Assert.Equal(new[] { "a", "b" }, rows.Select(r => r.Name));
            // Last(1) gives the newest row.
            Assert.Equal(2.5, reopened.TbRow.Last(1).Single().Value);
            Assert.Equal(0, rows[0].NotStored);
        }

        [Fact]
        public void ChangedColumns_BackupAndRecreate()
        {
            string dir = TempDir();
            string path = Path.Combine(dir, "data.sqlite3");
            var db = new RowDb(path);
            db.Init();
            db.TbRow.Add(new Db_Row { ID = db.TbRow.FreeID, Name = "old" });

            var v2 = new RowDbV2(path);
            // Init answers false, one .bk copy of the old file appears beside it, and the new
            // table starts empty.
            Assert.False(v2.Init());
            Assert.Single(Directory.GetFiles(dir, "data.sqlite3.*.bk"));
            Assert.Empty(v2.TbRow.Find(null));
            v2.TbRow.Add(new Db_RowV2 { ID = v2.TbRow.FreeID, Flag = true });
            Assert.True(v2.TbRow.Find(null).Single().Flag);
        }
    }
}
