/*
 * SQLite context exposing the sign and roll tables; one constructor takes any database path, the
 * other opens a fixed default file.
 */
using SQLite;

namespace LANROTEC.Thick.Blowing.Server.Model
{
    public class OrgDbModel : SQLiteDbContext
    {
        
        public DBTable<Db_Sign> TbSign { get; } = new DBTable<Db_Sign>();
        public DBTable<Db_Roll> TbRoll { get; } = new DBTable<Db_Roll>();

        public OrgDbModel(string dbpath) : base(dbpath)
        {
        }

        /// <summary>
        /// Chains to the path constructor with a hard-coded absolute path on drive D.
        /// </summary>
        public OrgDbModel() : this(@"D:\blowingdata\thickness_fix_org.sqlite3")
        {
        }
    }
}
