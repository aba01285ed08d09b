using System;
using System.Net;

using System.Net.Sockets;
using System.Threading;

namespace LANROTEC.Modbus.WithThread
{
    /// <summary>
    /// Used when acting as the server: it reports the address and values that a remote client asks
    /// for.
    /// </summary>
    public delegate void GetValueHander(int addr, object values);

    /// <summary>
    /// Used when acting as the server: it reports the address and values that a remote client has
    /// written.
    /// </summary>
    public delegate void SetValueHander(int addr, object values);

    public interface IModbusServer
    {
        // 當作 Server 端(被 client 連). 需要知道什麼時後送了東西.
        GetValueHander GetValue { get; }
        /// <summary>
        /// Both handlers are get-only, so the server implementation supplies them.
        /// </summary>
        SetValueHander SetValue { get; }

        // 不管 promax 或者 當作 client 都需要設置 超時.
        TimeSpan Timeout { get; set; }

        // 當 作 server 端 (被client 連) 需要設置 此項
        IPEndPoint LocalEP { get; set; }

        /// <summary>
        /// 目前連入裝置的數量
        /// </summary>
        int ConnectedCnt { get; }

        /// <summary>
        /// 是否已啟動
        /// </summary>
        bool IsRunning { get; set; }

        string ErrMsg { get; set; } // 錯誤訊息

        void Start();
        void Stop();
    }
}
