/*
 * Holds one warning record (time, error code, state, cause and handling text) and converts it to
 * and from a four-column comma-separated line whose column order matches GetHeader. ToString
 * writes the columns and TryParse reads them back in the same order. The database key ID and
 * Accessory are not part of the line.
 */
using System;
using LANROTEC;
using LANROTEC.Thick.RemoteHistory;
using SQLite;
using LANROTEC.OBJComponents.Server.Model;

namespace LANROTEC.OBJComponents.Common
{
    public class LanrotecData_WarningHistory : ILanrotecData,IDbBase
    {
        /// <summary>
        /// 用于数据库存储 主键
        /// </summary>
        public long ID { set; get; }

        public DateTime Time { set; get; }

        public int ErrCode { set; get; }

        public ERR_STATE State { set; get; }

        /// <summary>
        /// 原因
        /// </summary>
        public string Description { set; get; }

        /// <summary>
        /// 处理方法
        /// </summary>
        public string Accessory { set; get; }

        /// <summary>
        /// Copies every property except ID, which stays 0 on the new object.
        /// </summary>
        public LanrotecData_WarningHistory Clone()
        {
            var me = new LanrotecData_WarningHistory();
            me.Time = this.Time;
            me.ErrCode = this.ErrCode;
            me.State = this.State;
            me.Description = this.Description;
            me.Accessory = this.Accessory;

            return me;

        }

        public LanrotecData_WarningHistory()
        {

        }
        
        public string GetHeader()
        {
            return "时间,出错码,状态,描述";
        }

        /// <summary>
        /// The header argument is not read. A line with fewer than four fields returns false, and
        /// fields after the fourth are ignored. Parsing stops at the first field that fails, so
        /// properties set before that field keep their new values.
        /// </summary>
        public bool TryParse(string header, string str)
        {
            var strs = str.Split(',');
            if (strs.Length < 4) return false;

            DateTime t;
            if (DateTime.TryParse(strs[0], out t)) Time = t;
            else return false;

            int ec;
            if (int.TryParse(strs[1], out ec)) ErrCode = ec;
            else return false;

            ERR_STATE es;
            // Accepts the member name that ToString writes, such as the text of State.ToString(),
            // and also a numeric string.
            if (Enum.TryParse<ERR_STATE>(strs[2], out es)) State = es;
            else return false;

            

            // Description is taken as written, and Accessory is left unchanged.
            Description = strs[3];



            return true;
        }

        public override string ToString()
        {
            var rstr = Time.ToString();
            rstr += "," + ErrCode.ToString();
            rstr += "," + State.ToString();
            rstr += "," + Description;
            return rstr;
        }
    }
}
