/*
 * Binds one property of an owner object to a PLC address and keeps both the application value and
 * its raw PLC form. The constructor sizes plcValue: a bool for BOOL, otherwise a ushort array of
 * ModbusMapper.RegSize(type) words, from which endAddr is derived. ToPropertyObj fills value from
 * plcValue, and ToPLCObj fills plcValue from value, both through RegTypeConverter with scale
 * applied.
 */
using System;
using System.Linq;

namespace LANROTEC.Modbus
{
    public class DataToRegs
    {
        public ModbusMapper mapper;
        public PLCAddressArea dataArea;
        public int addr;
        public int endAddr;
        public REG_TYPE type;
        public double scale;
        public object owner;
        public string propertyName;//bind to propertyName
        public object value;//和属性互绑的接口，主程序设置的值，由系统将其同步到plcvalue，再发给plc
        public object plcValue;//由系统自动管理的值，存plc的值，可以直接赋值给value
        public bool isPlcValueChanged;//外层程序监控这个变量，看是否plc值改变

        public bool isNeedUpdate=false;//如果value被改变，应用新值时产生

        public DataToRegs(ModbusMapper mapper, PLCAddressArea dataArea, int addr, REG_TYPE type, double scale, object owner,string propertyname)
        {
            this.mapper = mapper;
            this.dataArea = dataArea;
            this.addr = addr;
            this.type = type;
            this.scale = scale;
            this.owner = owner;
            // string.Copy throws ArgumentNullException when propertyname is null.
            this.propertyName = string.Copy(propertyname);

            if (type == REG_TYPE.BOOL)
            {
                plcValue = false;
                endAddr = addr;
            }
            else
            {
                plcValue = new ushort[ModbusMapper.RegSize(type)];
                // Last register covered; a two-word array at addr 100 gives endAddr 101.
                endAddr = addr + ((ushort[])plcValue).Count() - 1 ;
            }


        }
        //plc值的转换
        public object ToPropertyObj(object plc_value)
        {
            return RegTypeConverter.ToObject(plc_value,type,scale);
        }

        public void ToPropertyObj()
        {
            this.value = ToPropertyObj(this.plcValue);
        }

        public object ToPLCObj(object value)
        {
            return RegTypeConverter.ToRegs(value, type,scale);
        }

        public void ToPLCObj()
        {
            object plcObj = ToPLCObj(this.value);
            switch (dataArea)
            {
                case PLCAddressArea.Coil:
                    // For coils the converted bool replaces plcValue outright.
                    this.plcValue = plcObj;
                    break;
                case PLCAddressArea.Register:
                    ushort[] buf = plcObj as ushort[];
                    ushort[] target = plcValue as ushort[];
                    // Copies into the existing array so plcValue keeps the same array instance;
                    // buf must hold at least target.Length words.
                    Array.Copy(buf, target, target.Length);
                    break;
            }
        }

       

        public override string ToString()
        {
            return propertyName + " [" + ((int)dataArea).ToString() + "](" + addr.ToString() + ")";
        }
    }
}
