using System;
using System.Collections.ObjectModel;
using System.Net;

namespace BriveNia
{
    /// <summary>
    /// Network side of ILanrotecAD: connection state, whether CRC checking is on, and the queued sync
    /// orders.
    /// </summary>
    public interface ILanrotecADClient : ILanrotecAD
    {
        Boolean IsConnected { get; }

        /// <summary>
        /// Number of connections made so far; it goes up with each reconnect.
        /// </summary>
        int ConnectCnt { get; } // 网络连接数

        Boolean HasCRC { get; set; }

        // 连接服务器
        void Connect();
        void Connect(IPEndPoint ep);
        void ReConnect();
        int LastPos2At01 { get; }

        // 同步运动
        Boolean IsSync { get; }
        ObservableCollection<SyncOrder> SyncOrders { get; }

    }
}
