namespace LANROTEC.Modbus
{
    /// <summary>
    /// Numeric values are part of the contract: DataToRegs.ToString prints (int)dataArea, so
    /// renumbering changes that text.
    /// </summary>
    public enum PLCAddressArea
    {
        Coil = 0,//线圈状态-读 写  功能码 0X 1H 5H 15 
        Input=1,//输入触点-只读    2X 2
        Holding=3,//保持状态   3X 3H  6H 16
        Register=4,//输入寄存器-只读    4X  5 16
        系统存储器 = Coil,
    }
}
