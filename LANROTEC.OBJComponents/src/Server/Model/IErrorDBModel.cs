/*
 * Exposes an SQLite helper and the table of DB_Error records.
 */
using SQLite;

namespace LANROTEC.OBJComponents.Server.Model
{
    public interface IErrorDBModel
    {
        SQLiteHelper sqliteHelper { get; }
        DBTable<DB_Error> TbError { get; }
    }
}
