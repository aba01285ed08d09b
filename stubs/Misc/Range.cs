// Stand-in for the maker's utility library Misc: an integer interval.
using System;

namespace Misc
{
    public class Range
    {
        public int Begin { get; set; } = MyBase.NULL_VALUE;
        public int End { get; set; } = MyBase.NULL_VALUE;

        public int Width { get { return End - Begin + 1; } }
        public int Mid { get { return (Begin + End) / 2; } }
        public bool IsValid { get { return Begin.ISVALIDATA() && End.ISVALIDATA(); } }

        public void Copy(Range src)
        {
            Begin = src.Begin;
            End = src.End;
        }

        public byte[] ToBytes()
        {
            byte[] buf = new byte[8];
            Array.Copy(BitConverter.GetBytes(Begin), 0, buf, 0, 4);
            Array.Copy(BitConverter.GetBytes(End), 0, buf, 4, 4);
            return buf;
        }

        public bool TryParse(byte[] buf, int index)
        {
            if (buf == null || buf.Length < index + 8)
                return false;
            Begin = BitConverter.ToInt32(buf, index);
            End = BitConverter.ToInt32(buf, index + 4);
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is Range r && r.Begin == Begin && r.End == End;
        }

        public override int GetHashCode()
        {
            return Begin * 397 ^ End;
        }

        public override string ToString()
        {
            return $"{Begin}-{End}";
        }
    }
}
