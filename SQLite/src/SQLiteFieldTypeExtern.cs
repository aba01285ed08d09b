/*
 * Extension methods that turn DateTime, string and double values into SQLite literal text for
 * building SQL statements.
 */
using System;
using NLog;

namespace SQLite
{
    public static class SQLiteFieldTypeExtern
    {
        public static string ToStringOfSQLiteFieldType(this DateTime dt)
        {
            return string.Format("'{0:yyyy-MM-dd HH:mm:ss.fff}'", dt);
        }
        public static string ToStringOfSQLiteFieldType(this string str)
        {
            // Null becomes '' and each single quote is doubled, so it's becomes 'it''s'.
            return "'" + (str ?? string.Empty).Replace("'", "''") + "'";
        }
        public static string ToStringOfSQLiteFieldType(this Double d)
        {
            // NaN maps to NULL; invariant culture keeps the decimal point a dot, e.g. 1.5.
            if (Double.IsNaN(d))
                return "NULL";
            else
                return d.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
