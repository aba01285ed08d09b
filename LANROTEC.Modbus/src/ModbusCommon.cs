/*
 * Builds and parses Modbus TCP frames. Pack_Proto.ToBytes writes the MBAP header (transaction id,
 * protocol id 0, length) and then the unit id, function code and data. TryParse reads the same
 * layout back from a receive buffer and reports how many bytes one frame used. The COMMON helpers
 * do the big-endian 16-bit conversions that both directions rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.Modbus
{
    public static class COMMON
    {
        public static ushort ToUInt16_Big_endian(byte[] value, int startIndex)
        {
            // High byte first: the bytes 0x12, 0x34 at startIndex give 0x1234.
            return (ushort)((value[startIndex] << 8) | value[startIndex + 1]);
        }

        public static byte[] GetBytes_Big_endian(this ushort value)
        {
            var arr = new byte[2];
            arr[0] = (byte)(value >> 8);
            arr[1] = (byte)(value);
            return arr;
        }
    }

    public class Pack_Proto
    {
        public ushort tranid;
        public byte unitid;
        public byte func;
        public byte[] buf = null;
        public byte[] ToBytes()
        {
            List<byte> buf = new List<byte>();
            buf.AddRange(COMMON.GetBytes_Big_endian(tranid));
            buf.AddRange(COMMON.GetBytes_Big_endian(0)); //protocol
            // The length field counts the unit id and function code plus the data, so a 4-byte
            // payload gives 6.
            ushort len = (ushort)(2 + (this.buf == null ? 0 : this.buf.Count()));
            buf.AddRange(COMMON.GetBytes_Big_endian(len));
            buf.Add(this.unitid);
            buf.Add(this.func);
            if (this.buf != null)
                buf.AddRange(this.buf);



            return buf.ToArray();
        }
        public bool TryParse(byte[] value, int startIndex, int value_len, out int rlen)
        {
            rlen = 0;
            // Eight bytes is the smallest frame: six header bytes plus the unit id and function
            // code.
            int pack_len = 8;

            if (value_len < pack_len)
                return false;


            int index = startIndex;
            this.tranid = COMMON.ToUInt16_Big_endian(value, index);
            index += 2;
            ushort tmp = COMMON.ToUInt16_Big_endian(value, index);
            index += 2;
            int body_len = COMMON.ToUInt16_Big_endian(value, index);
            index += 2;
            if (body_len < 2)
                return false;
            // Adds the data bytes beyond the unit id and function code. A length field of 6 gives
            // a 12-byte frame, which is what rlen reports so the caller can advance past this
            // frame.
            pack_len += (int)body_len - 2;

            if (value_len < pack_len)
                return false;

            this.unitid = value[index];
            index += 1;
            this.func = value[index];
            index += 1;

            body_len -= 2;

            if (body_len > 0)
            {
                this.buf = new byte[body_len];
                Array.Copy(value, index, this.buf, 0, body_len);
            }

            rlen = pack_len;
            return true;
        }
    }
}
