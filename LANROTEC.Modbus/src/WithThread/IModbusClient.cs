using System;
using System.Net;
using System.Collections.Generic;

namespace LANROTEC.Modbus.WithThread
{
    /// <summary>
    /// Blocking client: every call waits for the reply or the timeout and reports failure as false,
    /// with the details in ErrMsg.
    /// </summary>
    public interface IModbusClient
    {
        /// <summary>
        /// 不管 promax 或者 當作 client 都需要設置 超時.
        /// </summary>
        TimeSpan Timeout { get; set; }

        /// <summary>
        /// 是否連接好了
        /// </summary>
        bool IsConnected { get; set; }

        /// <summary>
        /// client 端要連線的 remote 端 IP + Port
        /// </summary>
        IPEndPoint RemoteEP { get; set; }

        string ErrMsg { get; set; } // 錯誤訊息
        #region blocking
        /// <summary>
        /// Returns false when the connection fails; the mapper retries every second.
        /// </summary>
        bool Connect();
        void Close();

        /// <summary>
        /// The read values are only valid when the call returns true.
        /// </summary>
        bool Do_01(int addr, int cnt, out IEnumerable<bool> values);
        bool Do_03(int addr, int cnt, out IEnumerable<UInt16> values);
        bool Do_05(int addr, Boolean data);
        /// <summary>
        /// Writes all the given coils starting at addr in one request.
        /// </summary>
        bool Do_0F(int addr, IEnumerable<bool> datas);
        bool Do_10(int addr, IEnumerable<UInt16> datas);
        #endregion
    }
}
