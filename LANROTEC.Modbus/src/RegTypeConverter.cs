/*
 * Converts between raw PLC values and scaled application values. ToObject turns a bool or a ushort
 * array into a bool or a float, multiplying by scale; ToRegs divides by scale and packs the result
 * into a ushort array. A negative scale on BOOL inverts the bit in both directions. For 32-bit
 * types word 0 holds the low 16 bits and word 1 the high 16 bits, and each word carries its low
 * byte first.
 */
using System;
using System.Text;

namespace LANROTEC.Modbus
{
   public class RegTypeConverter
    {
        //plc值的转换
        public static object ToObject(object plc_value, REG_TYPE type,double scale)
        {
            if(type == REG_TYPE.BOOL)
            {
                // plc_value must be a boxed bool here, or the unboxing throws
                // InvalidCastException.
                bool b = (bool)plc_value;
                if (scale < 0)
                    return !b;//取反状态
                else
                    return b;
            }
            ushort[] resp=(ushort[] )plc_value;
            switch (type)
            {
                // The Int16 cast reinterprets the word as signed: 0xFFFF becomes -1, which with
                // scale 0.1 gives -0.1.
                case REG_TYPE.INT16: return (float)((Int16)resp[0] * scale);
                case REG_TYPE.UINT16: return (float)((UInt16)resp[0] * scale);
                // Low word first: {0x0001, 0x0002} becomes 0x00020001, which is 131073, before
                // scaling.
                case REG_TYPE.UINT32: return (float)((float)(UInt32)(resp[0] | (resp[1] << 16)) * scale);
                case REG_TYPE.INT32: return (float)((float)(Int32)(resp[0] | (resp[1] << 16)) * scale);
                case REG_TYPE.FLOAT:
                    {
                        // BitConverter.ToSingle reads these bytes in machine byte order, so on a
                        // little-endian machine resp[0] supplies the low half of the IEEE bits.
                        byte[] b = new byte[4] { (byte)resp[0], (byte)(resp[0] >> 8), (byte)resp[1], (byte)(resp[1] >> 8) };
                        float val2 = System.BitConverter.ToSingle(b, 0);
                        // Readings beyond ±1,000,000 are replaced by 0 before scaling.
                        if (val2 > 1000000.0 || val2 < -1000000.0)
                            val2 = 0f;
                        val2 = (float)(val2 * scale);
                        return val2;
                    }
                default:
                    throw new Exception("ToObject type=" + type.ToString() + "不支持的类型");

            }


        }

        public static object ToRegs(object value, REG_TYPE type, double scale)
        {
            if (type == REG_TYPE.BOOL)
            {
                bool b =(bool)value;
                if (scale < 0)
                    return !b;//取反状态
                else
                    return b;
            }

            // value must be a boxed float; a boxed double or int throws InvalidCastException.
            float value2 = (float)value;
            // Undoes the scaling in ToObject, so 12.5 with scale 0.1 becomes 125.
            value2 = (float)(value2 / scale);
            switch (type)
            {
                case REG_TYPE.INT16: {
                        // The cast drops the fraction toward zero, so 12.7 stores as 12.
                        Int16 val = (Int16)value2;
                        ushort[] resp2 = new ushort[1] { (ushort)val };
                        return resp2; }
                case REG_TYPE.UINT16: {
                        UInt16 val = (UInt16)value2;
                        ushort[] resp2 = new ushort[1] { (ushort)val };
                        return resp2; }
                case REG_TYPE.FLOAT:
                    {
                        float val = (float)value2;
                        byte[] val_regs = BitConverter.GetBytes(val);
                        // Word 0 is built from bytes 0 and 1 and word 1 from bytes 2 and 3, which
                        // mirrors the layout ToObject reads.
                        ushort[] resp2 = new ushort[2] { (ushort)((val_regs[1] << 8) | (val_regs[0])) ,
                            (ushort)((val_regs[3] << 8) | (val_regs[2])) };
                        return resp2;
                    }
                case REG_TYPE.INT32:
                    {
                        Int32 val = (Int32)value2;
                        byte[] val_regs = BitConverter.GetBytes(val);
                        ushort[] resp2 = new ushort[2] { (ushort)((val_regs[1] << 8) | (val_regs[0])) ,
                            (ushort)((val_regs[3] << 8) | (val_regs[2])) };
                        return resp2;
                    }
                case REG_TYPE.UINT32:
                    {
                        UInt32 val = (UInt32)value2;
                        byte[] val_regs = BitConverter.GetBytes(val);
                        ushort[] resp2 = new ushort[2] { (ushort)((val_regs[1] << 8) | (val_regs[0])) ,
                            (ushort)((val_regs[3] << 8) | (val_regs[2])) };
                        return resp2;
                    }

                default: 
                    // Any type not listed, and BOOL is handled above, ends here with an exception.
                    throw new Exception("ToObject type=" + type.ToString() + "不支持的类型");

            }
        }
    }

}
