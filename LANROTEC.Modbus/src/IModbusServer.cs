namespace LANROTEC.Modbus
{
    /// <summary>
    /// 寄存器內容修改事件.
    /// </summary>
    /// <param name="e">寄存器的內容</param>
    public delegate void NameDataChangedEventHandler(object sender, DataToRegs e);

    /// <summary>
    /// Modbus型別
    /// <para>列舉</para>
    /// </summary>
    public  enum REG_TYPE
    {
        /// <summary>
        /// Unknown is zero, so an unset field defaults to it.
        /// </summary>
        Unknown= 0,
        FLOAT = 1,
        UINT16 = 2,
        INT16 = 3,
        /// <summary>
        /// The 32-bit types and FLOAT take more than one register.
        /// </summary>
        UINT32 = 4,
        INT32 = 5,
        BOOL = 6,
    }
}
