/*
 * Describes a table as a name plus an ordered field list and compares two descriptions field by
 * field. Equals records a readable reason for any mismatch in ErrorMsg; its messages label the
 * argument as 期待 and this instance as 数据库.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace SQLite
{
    public class SQLiteTableInfo
    {
        public string Name;
        public List<SQLiteFieldInfo> FieldInfos = new List<SQLiteFieldInfo>();

        /// <summary>
        /// Overwrites ErrorMsg on every call, ending with "OK" when the two descriptions match.
        /// </summary>
        public override bool Equals(object obj)
        {
            SQLiteTableInfo v = obj as SQLiteTableInfo;
            if (v.Name != Name)
            {
                ErrorMsg = "名称不相等 期待." + v.Name + "!=数据库." + Name;
                return false;
            }

            if (v.FieldInfos.Count() !=FieldInfos.Count())
            {
                ErrorMsg = string.Format("field 数量不同 期待.{0}!=数据库.{1}", v.FieldInfos.Count(), FieldInfos.Count());
                return false;
            }

            // Fields are compared by position, so the same columns in a different order count as
            // unequal.
            for (int i = 0; i < FieldInfos.Count(); i++)
            {
                if (!FieldInfos[i].Equals(v.FieldInfos[i]))
                {
                    ErrorMsg = string.Format("field 不同 期待.({0})!=数据库.({1})",v.FieldInfos[i],FieldInfos[i]);
                    return false;
                }
            }

            ErrorMsg = "OK";
            return true;
        }

        public string ErrorMsg { get; set; }
    }

    public class SQLiteFieldInfo
    {
        public string Type;
        public string Name;
        public bool IsKey;

        /// <summary>
        /// Equal only when type, name and key flag all match; the string comparisons are ordinal
        /// and case-sensitive.
        /// </summary>
        public override bool Equals(object obj)
        {
            var r = obj as SQLiteFieldInfo;
            if (Type != r.Type) return false;
            if (Name != r.Name) return false;
            if (IsKey != r.IsKey) return false;
            return true;
        }

        /// <summary>
        /// Produces text such as "id As INTEGER IsKey" for the mismatch messages.
        /// </summary>
        public override string ToString()
        {
            string r = Name + " As " + Type;
            if(IsKey)
                r += " IsKey";
            return r;
        }
    }

    
}
