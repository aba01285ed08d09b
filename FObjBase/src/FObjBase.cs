/*
 * Core types of the object protocol. Objects register by ID in a numbered FObjSys. Their
 * server-side virtual methods answer incoming GET, SET and CALL frames, and their client-side ones
 * receive replies, pushes and connection changes; every one has an empty default to override.
 * FObjServiceClientManager keeps one outgoing connection per connection name, created and started
 * on first request, and looks its target address up again from ConnAddrs on each connect attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FObjBase
{
    /// <summary>
    /// 异步返回
    /// </summary>
    public delegate void AsyncCBHandler(object asyncContext, object retData);

    /// <summary>
    /// 连接
    /// </summary>
    public interface IFConn
    {
        bool IsConnected { get; }
    }

    /// <summary>
    /// 二进制数据包
    /// </summary>
    public interface IPack
    {
        byte[] ToBytes();
        bool TryParse(byte[] value);
    }

    /// <summary>
    /// 推送订阅; REPORT_DISABLE 取消订阅, 其它都是订阅
    /// </summary>
    public enum SENSE_CONFIG
    {
        SC_NONE = 0,
        ADD = 1,
        SC_ADDSENSE = 2,
        CHANGE_REPORT = 3,
        REPORT_DISABLE = 4
    }

    /// <summary>
    /// 注明异步返回的类型
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AsyncCbAttribute : Attribute
    {
        public Type ReponseType;
        public AsyncCbAttribute(Type reponseType)
        {
            ReponseType = reponseType;
        }
    }

    /// <summary>
    /// 保存一次调用的来源, 以便之后回复
    /// </summary>
    public class ConnContext
    {
        public IFConn from;
        public uint srcid;
        public uint magic;
        public ConnContext(IFConn from, uint srcid, uint magic)
        {
            this.from = from;
            this.srcid = srcid;
            this.magic = magic;
        }
    }

    /// <summary>
    /// 对象, 以 ID 注册在 FObjSys
    /// </summary>
    public class FObj
    {
        public uint ID { get; set; }
        public FObjSys CurrObjSys { get; }

        /// <summary>
        /// Registration happens in the base constructor, so Find can already see the object before
        /// a derived constructor runs, while ID is still its default of 0 until the caller or
        /// derived class assigns it.
        /// </summary>
        public FObj(int objsys_idx)
        {
            CurrObjSys = FObjSys.Get(objsys_idx);
            CurrObjSys.Add(this);
        }

        #region 服务端
        /// <summary>
        /// Leaving infodata null makes Dispatch send no GET_REPLY at all for this request.
        /// </summary>
        public virtual void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            infodata = null;
        }
        public virtual void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
        }
        public virtual void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
        }
        #endregion

        #region 客户端
        public virtual void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
        }
        public virtual void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
        }
        /// <summary>
        /// asyncDelegate and asyncContext are whatever CallFunctionEx stored under this call's
        /// magic number; both are null when the overload without them was used.
        /// </summary>
        public virtual void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object asyncDelegate, object asyncContext)
        {
        }
        public virtual void ConnectNotify(IFConn from)
        {
        }
        #endregion
    }

    /// <summary>
    /// 服务地址, Addr = "ip:port"
    /// </summary>
    public class ConnAddr
    {
        public string ConnName { get; set; }
        public string Addr { get; set; }
    }

    /// <summary>
    /// 客户端连接, 每个连接名一个; 没有名字的是默认连接
    /// </summary>
    public class FObjServiceClientManager
    {
        public static FObjServiceClientManager Instance { get; } = new FObjServiceClientManager();

        public List<ConnAddr> ConnAddrs { get; } = new List<ConnAddr>();

        Dictionary<string, FConn> conns = new Dictionary<string, FConn>();

        /// <summary>
        /// Null is folded to "", so null and "" share one default connection. The lock keeps
        /// creation to one connection per name even when clients are built on several threads, and
        /// StartClient runs once, right after the connection is stored, starting its reconnect
        /// thread.
        /// </summary>
        internal FConn GetConn(string connName, FObjSys objSys)
        {
            lock (conns)
            {
                string key = connName ?? "";
                if (!conns.TryGetValue(key, out FConn conn))
                {
                    // The address is not captured here: the lambda rereads ConnAddrs at every
                    // connect attempt, so entries added or changed later take effect on the next
                    // reconnect.
                    conn = new FConn(objSys, () => GetAddr(key));
                    conns.Add(key, conn);
                    conn.StartClient();
                }
                return conn;
            }
        }

        System.Net.IPEndPoint GetAddr(string connName)
        {
            ConnAddr connAddr;
            lock (ConnAddrs)
                connAddr = ConnAddrs.LastOrDefault(c => (c.ConnName ?? "") == connName);
            // A missing entry yields null, which the connection thread treats as nothing to
            // connect to yet, retrying after a second.
            return connAddr == null ? null : Misc.StringConverter.ToIPEndPoint(connAddr.Addr);
        }
    }
}
