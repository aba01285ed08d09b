/*
 * Base for client-side proxies of a remote object. Construction registers the object in object
 * system 0 with a fresh client ID, records the remote service ID and takes the shared connection
 * for the given name. Connection changes arrive through ConnectNotify, which mirrors the
 * connection state into IsConnected.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FObjBase
{
    /// <summary>
    /// 客户端对象: 对应服务端 serviceId 的对象, 连接名 connName 的地址在 FObjServiceClientManager.ConnAddrs
    /// </summary>
    public class FObjServiceClient : FObj, INotifyPropertyChanged
    {
        protected IFConn mConn;
        protected uint mServerID;

        internal FConn Conn { get { return (FConn)mConn; } }

        /// <summary>
        /// 与服务器连接中
        /// </summary>
        public bool IsConnected { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public FObjServiceClient(uint serviceId) : this(serviceId, null)
        {
        }

        public FObjServiceClient(uint serviceId, string connName) : base(0)
        {
            //客户端对象在轮询线程创建; 连接的通知也在这个线程
            var pollModule = PollModule.Current;
            ID = CurrObjSys.AllocClientID();
            mServerID = serviceId;
            // If the link is already up, the notification is posted rather than called, so it runs
            // on a later poll tick after any derived constructor has finished; otherwise it comes
            // from the connection when it connects.
            mConn = FObjServiceClientManager.Instance.GetConn(connName, CurrObjSys);
            //已经连接的, 也通知一次
            if (mConn.IsConnected)
                pollModule.Post(() => ConnectNotify(mConn));
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override void ConnectNotify(IFConn from)
        {
            // The comparison absorbs duplicate reports, such as the posted one and the
            // connection's own, so PropertyChanged fires once per real change.
            if (IsConnected != from.IsConnected)
            {
                IsConnected = from.IsConnected;
                NotifyPropertyChanged(nameof(IsConnected));
            }
        }
    }
}
