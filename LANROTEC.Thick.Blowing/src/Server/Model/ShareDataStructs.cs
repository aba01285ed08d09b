/*
 * In-memory and table forms of sign and roll records. The Db forms keep the array as a JSON string
 * that OrgLc_AutoMapperProfile converts to and from.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LANROTEC.Thick.Blowing.IService;
using SQLite;

namespace LANROTEC.Thick.Blowing.Server.Model
{
    public class Lc_Sign
    {
        public long ID { get; set; }

        public DateTime Time { get; set; }

        public SignData[] Signs { get; set; }
    }

    public class Lc_Roll
    {
        public long ID { get; set; }

        public DateTime Time { get; set; }

        public RollCell[] Signs { get; set; }
    }

    /// <summary>
    /// Each row type maps to its named table.
    /// </summary>
    [Table("Sign")]
    public class Db_Sign
    {
        /// <summary>
        /// PropertyIndex fixes the column order at 0 to 2, and ID is the key filled from FreeID.
        /// </summary>
        [Key, PropertyIndex(0)]
        public long ID { get; set; }
        [PropertyIndex(1)]
        public DateTime Time { get; set; }
        [PropertyIndex(2)]
        public string Signs { get; set; }

    }

    [Table("Roll")]
    public class Db_Roll
    {
        [Key, PropertyIndex(0)]
        public long ID { get; set; }
        [PropertyIndex(1)]
        public DateTime Time { get; set; }
        [PropertyIndex(2)]
        public string Signs { get; set; }

    }

}
