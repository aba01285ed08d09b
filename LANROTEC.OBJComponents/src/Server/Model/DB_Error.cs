/*
 * Maps one row of the Error table: the key ID, then time, error code, on/off flag, description and
 * accessory text, with PropertyIndex fixing their order from 0 to 5.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using SQLite;

namespace LANROTEC.OBJComponents.Server.Model
{
    [Table("Error")]
    public class DB_Error : IDbBase
    {
        [Key]
        [PropertyIndex(0)]
        public long ID { set; get; }
        [PropertyIndex(1)]
        public System.DateTime Time { set; get; }
        [PropertyIndex(2)]
        public int ErrCode { set; get; }
        [PropertyIndex(3)]
        public bool IsOn { set; get; }
        [PropertyIndex(4)]
        public string Descrption { set; get; }
        [PropertyIndex(5)]
        public string Accessory { set; get; }
    }
}
