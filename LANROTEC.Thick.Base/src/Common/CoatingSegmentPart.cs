/*
 * Holds a pair of doubles, Total and Distance, and raises a change notification whenever either
 * one is set. It also converts the pair to and from a 16-byte binary form. ToByte writes the
 * values and TryParse reads them back from the same layout at a given offset. Clone copies both
 * values into a new instance but not the event subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace LANROTEC.Thick.Base.Common
{
    public class CoatingSegmentPart:INotifyPropertyChanged
    {
        double total = 0.000;
        double distance = 0.000;
        public double Total 
        {
            get 
            { return total; } 
            set
            {
                total = value;
                NotifyPropertyChanged("Total");
            }
        }
        public double Distance {get
            {
                return distance;
            }
            set
            {
                distance = value;
                NotifyPropertyChanged("Distance");
            }
                }
        public CoatingSegmentPart Clone()
        {
            CoatingSegmentPart csp = new CoatingSegmentPart();
            csp.Total = this.Total;
            csp.Distance = this.Distance;
            return csp;
        }
        /// <summary>
        /// The result is always 16 bytes: Total fills bytes 0 to 7 and Distance fills bytes 8 to
        /// 15, both in BitConverter's platform byte order, which is the layout TryParse expects.
        /// </summary>
        public byte[] ToByte()
        {
            List<byte> bs = new List<byte>();
            bs.AddRange(BitConverter.GetBytes(this.Total));
            bs.AddRange(BitConverter.GetBytes(this.Distance));
            return bs.ToArray();
        }
        public bool TryParse(byte[] value, int offset)
        {
            // At least 16 bytes must remain after offset. For example, a length of 20 with offset
            // 5 leaves 15, so the method returns false and both properties stay unchanged.
            if (value.Length - offset < 8 * 2)
            {
                return false;
            }
            else
            {
                // The values are assigned through the properties, so each successful parse raises
                // two PropertyChanged events.
                this.Total = (BitConverter.ToDouble(value, offset));
                this.Distance = (BitConverter.ToDouble(value, offset + 8));
                return true;
            }
        }
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
