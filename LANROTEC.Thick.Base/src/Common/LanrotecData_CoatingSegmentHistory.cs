/*
 * Holds one coating-segment history record: a time, an alarm code and per-part total and blank
 * measurements. The record converts to and from a CSV row and a binary block. The text TryParse
 * needs the header line made by GetHeader to learn the part count. The binary form is a 20-byte
 * fixed head followed by 16 bytes per part, written by ToBytes and read by the byte TryParse. Both
 * parsers clear and refill the same CoatingPart collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LANROTEC.Thick.RemoteHistory;

namespace LANROTEC.Thick.Base.Common
{
    public class LanrotecData_CoatingSegmentHistory : ILanrotecData, INotifyPropertyChanged
    {
        private DateTime time;

        public DateTime Time
        {
            get { return time; }
            set 
            {
                if (time.Equals(value)) return;
                time = value; 
                NotifyPropertyChanged("Time");
            }
        }

        private int errno = 0;

        public int Errno
        {
            get { return errno; }
            set 
            {
                if (errno == value) return;
                errno = value; 
                NotifyPropertyChanged("Errno");
            }
        }

        /// <summary>
        /// Starts at 1, so a fresh record's header still has one total/blank column pair.
        /// </summary>
        private int partcount = 1;

        public int PartCount
        {
            get { return partcount; }
            set 
            {
                if (partcount == value) return;
                partcount = value;
                NotifyPropertyChanged("PartCount");
            }
        }

        /// <summary>
        /// Has no setter: the parsers clear and refill this same instance, so anything bound to it
        /// keeps seeing the live list.
        /// </summary>
        private ObservableCollection<CoatingSegmentPart> coatingPart = new ObservableCollection<CoatingSegmentPart>();

        public ObservableCollection<CoatingSegmentPart> CoatingPart
        {
            get { return coatingPart; }
        }

        /// <summary>
        /// Builds two fixed columns, then a numbered total/blank pair for each part from 0 to
        /// PartCount-1; with PartCount 3 the last column is the blank label with 2, which the text
        /// TryParse reads back.
        /// </summary>
        public string GetHeader()
        {
            string resut = "时间,报警码";
            for (int i = 0; i < PartCount; i++)
            {
                resut += ",总长" + i;
                resut += ",留白" + i;
            }
            return resut;
        }

        public override string ToString()
        {
            string resut = Time.ToString("yyyy/MM/dd HH:mm:ss");
            resut += "," + Errno;
            for (int i = 0; i < PartCount; i++)
            {
                if (i < CoatingPart.Count)
                {

                    resut += "," + CoatingPart[i].Total.ToString("F1");
                    resut += "," + CoatingPart[i].Distance.ToString("F1");
                }
                else
                {
                    // Parts missing from the collection become two empty cells, so the row stays
                    // as wide as GetHeader; the text TryParse skips such empty pairs.
                    resut += ",,";
                }
            }
            return resut;
        }

        /// <summary>
        /// Returns false at the first field that fails, and fields assigned before that point keep
        /// their new values.
        /// </summary>
        public bool TryParse(string header_str, string str)
        {
            CoatingPart.Clear();
            int index = 0;
            //解析头
            string[] headers = header_str.Split(',');
            if (headers.Length < 4) return false;//起码要有4个
            Regex regex = new Regex(@"留白\d+");
            Match match = regex.Match(headers.Last());
            if (!match.Success) return false;
            //剩余的应为区间数量的两倍
            regex = new Regex(@"\d+");
            // The number after the last blank label is the highest zero-based part index, so a
            // header ending in 2 gives PartCount 3, and the row then needs at least 2 + 3*2 = 8
            // fields.
            PartCount = int.Parse(regex.Match(match.Value).Value) + 1;
            string[] datas = str.Split(',');
            if (datas.Length < 2 + PartCount * 2) return false;
            DateTime dt;
            if (!DateTime.TryParse(datas[index], out dt)) return false;
            index++;
            Time = dt;
            int res;
            if (!int.TryParse(datas[index], out res)) return false;
            index++;
            Errno = res;
            double resd;
            for (int i = 0; i < PartCount; i++)
            {
                // An empty total cell marks an absent part: both its cells are skipped and nothing
                // is added, so CoatingPart can end up shorter than PartCount.
                if(string.IsNullOrWhiteSpace(datas[index]))
                {
                    index += 2;
                    continue;
                }
                CoatingSegmentPart part = new CoatingSegmentPart();
                if (!double.TryParse(datas[index], out resd)) return false;
                index++;
                part.Total = resd;
                //，留白
                if (!double.TryParse(datas[index], out resd)) return false;
                index++;
                part.Distance = resd;
                CoatingPart.Add(part);
            }
            return true;
        }

        /// <summary>
        /// Reads from offset an 8-byte tick count, a 4-byte alarm code, a 4-byte PartCount and a
        /// 4-byte stored part count, then 16 bytes per part; on success count is the number of
        /// bytes the record spans.
        /// </summary>
        public bool TryParse(byte[] value, int offset, out int count)
        {
            int index = offset;
            count = 20;
            if (value.Length - offset < count) return false;

            CoatingPart.Clear();
            //时间 64位整形占用8位
            Time = new DateTime(BitConverter.ToInt64(value, index));
            index += 8;
            //报警码 32位整形占用4位
            Errno = BitConverter.ToInt32(value, index);
            index += 4;
            //PartCount
            PartCount = BitConverter.ToInt32(value, index);
            index += 4;
            // 区间数量 32位整形占用4位
            int part_count = BitConverter.ToInt32(value, index);
            index += 4;
            // 规则情况下的总长度
            count += part_count * 16;
            if (value.Length - offset < count)
                return false;//长度错误
            //区间根据区间数量定义
            for (int i = 0; i < part_count; i++)
            {
                CoatingSegmentPart part = new CoatingSegmentPart();
                part.TryParse(value, index);
                index += 16;
                CoatingPart.Add(part);
            }
            return true;
        }

        public byte[] ToBytes()
        {
            List<byte> datas = new List<byte>();
            datas.AddRange(BitConverter.GetBytes(Time.Ticks));
            datas.AddRange(BitConverter.GetBytes(Errno));
            datas.AddRange(BitConverter.GetBytes(PartCount));
            // Only min(PartCount, CoatingPart.Count) parts are written, e.g. PartCount 5 with 3
            // parts stores 3; the byte TryParse uses this stored count to size the part block.
            int part_count = PartCount < CoatingPart.Count ? PartCount : CoatingPart.Count;
            datas.AddRange(BitConverter.GetBytes(part_count));
            for (int i = 0; i < part_count; i++)
                datas.AddRange(CoatingPart[i].ToByte());
            return datas.ToArray();
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 通知某一属性已传新值
        /// </summary>
        /// <param name="propertyname">相关属性名</param>
        protected void NotifyPropertyChanged(String propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion
    }
}
