/*
 * Converts product parameters to and from the byte layout described on the class. TryParse accepts
 * exactly the byte count that ToBytes produces.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FObjBase;

namespace LANROTEC.Thick.Base.Common
{
    /// <summary>
    /// 产品参数. Binary layout: int name length, UTF-8 name, int target, int alarm, double comp,
    /// int shift, int beginNo, int endNo, int dataBeginNo, int dataEndNo (BitConverter order).
    /// </summary>
    public class ProfileParam : IPack
    {
        public string pname = "";
        public int target;
        public int alarm;
        public double comp;
        public int shift;
        public int beginNo;
        public int endNo;
        public int dataBeginNo;
        public int dataEndNo;

        public byte[] ToBytes()
        {
            List<byte> list = new List<byte>();
            // A null name is written with zero length, so it reads back as an empty string.
            byte[] name = Encoding.UTF8.GetBytes(pname ?? "");
            list.AddRange(BitConverter.GetBytes(name.Length));
            list.AddRange(name);
            list.AddRange(BitConverter.GetBytes(target));
            list.AddRange(BitConverter.GetBytes(alarm));
            list.AddRange(BitConverter.GetBytes(comp));
            foreach (int v in new[] { shift, beginNo, endNo, dataBeginNo, dataEndNo })
                list.AddRange(BitConverter.GetBytes(v));
            return list.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            if (value == null || value.Length < 4)
                return false;
            int len = BitConverter.ToInt32(value, 0);
            // The total size must be exact: a 4-byte length, the name, two ints, one double and
            // five ints, which is len + 40 bytes, so a 3-byte name needs 43 bytes. A negative
            // length or any other size fails before any field is assigned, so the object keeps its
            // old values.
            if (len < 0 || value.Length != 4 + len + 4 * 2 + 8 + 4 * 5)
                return false;
            int index = 4;
            pname = Encoding.UTF8.GetString(value, index, len);
            index += len;
            target = BitConverter.ToInt32(value, index); index += 4;
            alarm = BitConverter.ToInt32(value, index); index += 4;
            comp = BitConverter.ToDouble(value, index); index += 8;
            shift = BitConverter.ToInt32(value, index); index += 4;
            beginNo = BitConverter.ToInt32(value, index); index += 4;
            endNo = BitConverter.ToInt32(value, index); index += 4;
            dataBeginNo = BitConverter.ToInt32(value, index); index += 4;
            dataEndNo = BitConverter.ToInt32(value, index);
            return true;
        }
    }
}
