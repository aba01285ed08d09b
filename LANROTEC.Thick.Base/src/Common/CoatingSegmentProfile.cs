/*
 * Holds a named product profile with an observable list of coating parts and converts it to and
 * from a flat byte layout: a 4-byte name length, the name bytes, a 4-byte part count, then the
 * bytes of each part. ProductName raises PropertyChanged only when its value actually changes. The
 * part list has no setter, so callers edit its contents rather than replace it. ToBytes and
 * TryParse follow the same layout, and TryParse reads each part as a fixed 16 bytes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;


namespace LANROTEC.Thick.Base.Common {
    public class CoatingSegmentProfile : INotifyPropertyChanged {
        string productname;
        public string ProductName {
            get {
                return productname;
            }
            set {
                if (productname != value) {
                    productname = value;
                    NotifyPropertyChanged("ProductName");
                }
            }
        }

        ObservableCollection<CoatingSegmentPart> coatingpartlist = new ObservableCollection<CoatingSegmentPart>();
        public ObservableCollection<CoatingSegmentPart> CoatingPartList {
            get {
                return coatingpartlist;
            }
        }

        /// <summary>
        /// Integers are written with BitConverter, so byte order follows the machine's. A null
        /// result from the converter is stored as a zero length with no name bytes after it.
        /// </summary>
        public byte[] ToBytes() {
            List<byte> bytelist = new List<byte>();

            byte[] bs_name = Misc.Converter.StringToBytes(this.ProductName);
            if (bs_name == null) {
                bytelist.AddRange(BitConverter.GetBytes((int)0));
            } else {
                bytelist.AddRange(BitConverter.GetBytes(bs_name.Length));
                bytelist.AddRange(bs_name);
            }

            bytelist.AddRange(BitConverter.GetBytes(this.CoatingPartList.Count()));
            for (int i = 0; i < this.CoatingPartList.Count(); i++)
                bytelist.AddRange(this.CoatingPartList[i].ToByte());

            return bytelist.ToArray();
        }

        public bool TryParse(byte[] value, int offset, out int cnt) {

            // cnt starts at 8 for the two 4-byte headers (name length and part count) and grows as
            // each length is read, so it ends as the total bytes consumed. For example, a 5-byte
            // name and 2 parts give 8 + 5 + 32 = 45.
            cnt = 8;
            if (value.Length - offset < cnt)
                return false;

            int curPos = offset;
            int len; // text length

            len = BitConverter.ToInt32(value, curPos);
            curPos += 4;
            cnt += len;

            if (value.Length - offset < cnt)
                return false;

            byte[] bs_name = new byte[len];
            Array.Copy(value, curPos, bs_name, 0, len);
            curPos += len;

            string name = Misc.Converter.BytesToString(bs_name);

            int Num = BitConverter.ToInt32(value, curPos);
            curPos += 4;
            cnt += Num * 16;

            if (value.Length - offset < cnt)
                return false;

            // Clearing and assigning happen only after every length check has passed, so a false
            // return leaves the existing name and parts as they were.
            this.CoatingPartList.Clear();

            this.ProductName = name;

            for (int i = 0; i < Num; i++) {
                CoatingSegmentPart part = new CoatingSegmentPart();
                part.TryParse(value, curPos);
                curPos += 16;
                this.CoatingPartList.Add(part);
            }

            return true;
        }

        /// <summary>
        /// Raises the event only when a handler is attached; ProductName calls it only after a real
        /// change.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
