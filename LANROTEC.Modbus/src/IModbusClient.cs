using System;

namespace LANROTEC.Modbus
{
    /// <summary>
    /// 
    /// PLC變數類型列舉.
    /// <para>
    /// 允許 modbus 使用的只有
    /// 讀寫線圈(01,05,15)暫存器(03,06,16)
    /// </para>
    /// </summary>
    public enum PLCAddressArea
    {
        /// <summary>
        /// 讀寫線圈(01,05,15)
        /// </summary>
        Coil,
        /// <summary>
        /// 讀寫暫存器(03,06,16)
        /// </summary>
        Register,
    }


    
    /// <summary>
    /// Modbus函式庫(Client)錯誤代碼
    /// </summary>
    public enum ModbusClient_Errno
    {
        /// <summary>
        /// Success is zero and errors are negative values.
        /// </summary>
        OK = 0,
        ///<summary>
        ///傳輸次數過多。
        ///</summary>
        TOO_MUCH_TRANS = -1,
    }

    /// <summary>
    /// Each call returns an error code instead of a success flag; the read results are passed to
    /// the callback together with AsyncState.
    /// </summary>
    public interface IModbusClient
    {
        #region Blocking

        #region Read

        /// <summary>
        /// 讀取Coil(function code=01).
        /// </summary>
        /// <param name="addr">起始寄存器位置[0, 65535]</param>
        /// <param name="cnt">欲讀取的寄存器數量[0~?]</param>
        /// <param name="AsyncDelegate">讀取成功後欲使用的callback delegate</param>
        /// <param name="AsyncState">要傳入delegate的參數</param>
        /// <returns></returns>
        ModbusClient_Errno Do_01(UInt16 addr, UInt16 cnt, Action<bool[], object> AsyncDelegate, object AsyncState);
        /// <summary>
        /// 讀取Holding Register(function code=03)
        /// 
        /// </summary>
        /// <param name="addr">起始寄存器位置[0, 65535]</param>
        /// <param name="cnt">欲讀取的寄存器數量[0~?]</param>
        /// <param name="AsyncDelegate">讀取成功後欲使用的callback delegate</param>
        /// <param name="AsyncState">要傳入delegate的參數</param>
        /// <returns></returns>
        ModbusClient_Errno Do_03(UInt16 addr, UInt16 cnt, Action<UInt16[], object> AsyncDelegate, object AsyncState);

        #endregion

        #region Write

        /// <summary>
        /// 變更Coil數值(function code=05).
        /// 只能用來改變一個Coil的狀態.
        /// </summary>
        /// <param name="addr">起始寄存器位置[0, 65535]</param>
        /// <param name="data"></param>
        /// <returns></returns>
        ModbusClient_Errno Do_05(UInt16 addr, Boolean data);


        /// <summary>
        /// 變更Coil數值(function code=05).
        /// 只能用來改變一個Coil的狀態.
        /// </summary>
        /// <param name="addr">起始寄存器位置[0, 65535]</param>
        /// <param name="data"></param>
        /// <param name="AsyncDelegate">寫入成功後欲使用的callback delegate</param>
        /// <param name="AsyncState">要傳入delegate的參數</param>
        /// <returns></returns>
        ModbusClient_Errno Do_05(UInt16 addr, Boolean data, Action<Object> AsyncDelegate, Object AsyncState);

        /// <summary>
        /// 寫入多個Coil(function code=15)
        /// 也可以寫入1個數值。
        /// </summary>
        /// <param name="addr">起始寄存器位置[0, 65535]</param>
        /// <param name="datas"></param>
        /// <returns></returns>
        ModbusClient_Errno Do_0F(UInt16 addr, bool[] datas);

        /// <summary>
        /// 寫入多個Coil(function code=15)
        /// 也可以寫入1個數值。
        /// </summary>
        /// <param name="addr">起始寄存器位置[0, 65535]</param>
        /// <param name="datas"></param>
        /// <param name="AsyncDelegate">寫入成功後欲使用的callback delegate</param>
        /// <param name="AsyncState">要傳入delegate的參數</param>
        /// <returns></returns>
        ModbusClient_Errno Do_0F(UInt16 addr, bool[] datas, Action<Object> AsyncDelegate, Object AsyncState);


        /// <summary>
        /// 寫入多個Holding Register(function code=16)
        /// 也可以寫入1個數值。
        /// </summary>
        /// <param name="addr">起始寄存器位置[0, 65535]</param>
        /// <param name="datas"></param>
        /// <returns></returns>
        ModbusClient_Errno Do_10(UInt16 addr, UInt16[] datas);

        /// <summary>
        /// 寫入多個Holding Register(function code=16)
        /// 也可以寫入1個數值。
        /// </summary>
        /// <param name="addr">起始寄存器位置[0, 65535]</param>
        /// <param name="datas"></param>
        /// <param name="AsyncDelegate">寫入成功後欲使用的callback delegate</param>
        /// <param name="AsyncState">要傳入delegate的參數</param>
        /// <returns></returns>
        ModbusClient_Errno Do_10(UInt16 addr, UInt16[] datas, Action<Object> AsyncDelegate, Object AsyncState);
        #endregion

        #endregion
    }
}
