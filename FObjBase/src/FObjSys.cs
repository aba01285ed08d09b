/*
 * Routes object messages over TCP. Senders build frames through FConn.Send, and each connection's
 * receive thread parses incoming frames and posts them to the PollModule thread. There Dispatch
 * finds the target object by ID and calls its virtual handler or answers a GET. Subscriptions are
 * kept as a bit mask per connection, target ID and subscriber ID and consulted by PushObjInfoEx.
 * Outstanding calls are remembered by magic number until their CALL_REPLY arrives. Server
 * connections are accepted on a background thread; client connections reconnect every second and
 * report state changes to their client objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FObjBase
{
    /// <summary>
    /// 对象系统: 登记对象, 在 TCP 上传递 GET, SET, CALL, SENSE 及 PUSH
    /// </summary>
    public class FObjSys
    {
        /// <summary>
        /// Members go on the wire as their byte value, GET as 0 through PUSH as 6, so reordering or
        /// inserting members changes what the other side decodes.
        /// </summary>
        internal enum KIND : byte
        {
            GET, GET_REPLY, SET, CALL, CALL_REPLY, SENSE, PUSH
        }

        /// <summary>
        /// One object system per index, created on first request; index 0 is the one Current and
        /// every client object use.
        /// </summary>
        static Dictionary<int, FObjSys> objSyses = new Dictionary<int, FObjSys>();

        public static FObjSys Current { get { return Get(0); } }

        internal static FObjSys Get(int objsys_idx)
        {
            lock (objSyses)
            {
                if (!objSyses.TryGetValue(objsys_idx, out FObjSys objSys))
                {
                    objSys = new FObjSys();
                    objSyses.Add(objsys_idx, objSys);
                }
                return objSys;
            }
        }

        List<FObj> objs = new List<FObj>();
        //客户端对象的ID, 不与服务端的ID冲突
        uint freeClientID = 0x80000000;
        //订阅: (连接, 服务对象ID, 客户对象ID) → 掩码
        Dictionary<Tuple<FConn, uint, uint>, uint> senses = new Dictionary<Tuple<FConn, uint, uint>, uint>();
        //等待回复的调用
        Dictionary<uint, Tuple<object, object>> pendingCalls = new Dictionary<uint, Tuple<object, object>>();
        /// <summary>
        /// Static, so magic numbers are unique across all object systems in the process;
        /// Interlocked.Increment makes the first one 1.
        /// </summary>
        static int magicNo;

        internal void Add(FObj obj)
        {
            lock (objs)
                objs.Add(obj);
        }

        /// <summary>
        /// Shares the objs lock so allocation is serialized; each call returns the counter and then
        /// advances it, giving 0x80000000, 0x80000001 and so on.
        /// </summary>
        internal uint AllocClientID()
        {
            lock (objs)
                return freeClientID++;
        }

        /// <summary>
        /// 同一 ID 的对象, 后登记的有效
        /// </summary>
        FObj Find(uint id)
        {
            lock (objs)
                return objs.FindLast(o => o.ID == id);
        }

        /// <summary>
        /// Copied with ToList inside the lock so callers can iterate and call ConnectNotify without
        /// holding it.
        /// </summary>
        internal IEnumerable<FObjServiceClient> ClientsOf(FConn conn)
        {
            lock (objs)
                return objs.OfType<FObjServiceClient>().Where(c => c.Conn == conn).ToList();
        }

        #region 服务端
        /// <summary>
        /// The accept loop runs on a background thread, which does not keep the process alive; each
        /// accepted socket gets its own FConn and receive thread.
        /// </summary>
        public void Start_Conn_Server(IPEndPoint ep)
        {
            TcpListener listener = new TcpListener(ep);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    new FConn(this, socket).StartReceive();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// ids: 主要对外的对象; 所有对象都可以访问
        /// </summary>
        public void Start_Conn_Server(IPEndPoint ep, uint[] ids)
        {
            Start_Conn_Server(ep);
        }

        /// <summary>
        /// Subscribers are matched by target ID over any connection. The match is snapshotted under
        /// the lock and sent outside it, so a slow socket does not block subscription changes. Each
        /// frame is addressed to the subscriber's object ID, Item3, with this object's ID as
        /// source.
        /// </summary>
        public void PushObjInfoEx(FObj obj, ushort infoid, byte[] data)
        {
            List<Tuple<FConn, uint, uint>> dests;
            lock (senses)
                dests = senses.Where(kv => kv.Key.Item2 == obj.ID && IsSensed(kv.Value, infoid)).Select(kv => kv.Key).ToList();
            foreach (var d in dests)
                d.Item1.Send(KIND.PUSH, d.Item3, obj.ID, 0, infoid, 0, 0, data);
        }

        /// <summary>
        /// Example: infoid 3 is sensed under mask 0x8 but not under 0x7; an infoid of 32 or more
        /// has no bit of its own and is sensed only under the full mask 0xFFFFFFFF.
        /// </summary>
        static bool IsSensed(uint mask, ushort infoid)
        {
            return infoid < 32 ? (mask & (1u << infoid)) != 0 : mask == uint.MaxValue;
        }

        /// <summary>
        /// The caller's Dispatch finds its pending callback by magic, so this must be the magic
        /// received with the CALL.
        /// </summary>
        public void PushCallFunctionEx(IFConn conn, uint destid, uint srcid, uint magic, ushort funcid, byte[] data)
        {
            (conn as FConn)?.Send(KIND.CALL_REPLY, destid, srcid, magic, funcid, 0, 0, data);
        }

        /// <summary>
        /// Run on the poll thread after a server connection ends, dropping every subscription that
        /// came through it.
        /// </summary>
        internal void RemoveSenses(FConn conn)
        {
            lock (senses)
            {
                foreach (var key in senses.Keys.Where(k => k.Item1 == conn).ToList())
                    senses.Remove(key);
            }
        }
        #endregion

        #region 客户端
        /// <summary>
        /// The answer arrives later as a GET_REPLY routed to the srcid object's PushGetValue. Like
        /// the other senders here, nothing is sent when conn is not an FConn or is disconnected.
        /// </summary>
        public void GetValueEx(IFConn conn, uint destid, uint srcid, ushort memid)
        {
            (conn as FConn)?.Send(KIND.GET, destid, srcid, 0, memid, 0, 0, null);
        }

        public void SetValueEx(IFConn conn, uint destid, uint srcid, ushort memid, byte[] data)
        {
            (conn as FConn)?.Send(KIND.SET, destid, srcid, 0, memid, 0, 0, data);
        }

        public void CallFunctionEx(IFConn conn, uint destid, uint srcid, ushort funcid, byte[] data)
        {
            CallFunctionEx(conn, destid, srcid, funcid, data, null, null);
        }

        /// <summary>
        /// The pending entry is stored before sending, so a fast reply cannot arrive before it
        /// exists; the plain overload stores a null delegate and context, so every CALL gets an
        /// entry.
        /// </summary>
        public void CallFunctionEx(IFConn conn, uint destid, uint srcid, ushort funcid, byte[] data, object asyncDelegate, object asyncContext)
        {
            uint magic = (uint)Interlocked.Increment(ref magicNo);
            lock (pendingCalls)
                pendingCalls[magic] = Tuple.Create(asyncDelegate, asyncContext);
            (conn as FConn)?.Send(KIND.CALL, destid, srcid, magic, funcid, 0, 0, data);
        }

        /// <summary>
        /// mask and cfg travel in the frame's own fields with no data; the receiving Dispatch
        /// merges them into its subscription table.
        /// </summary>
        public void SenseConfigEx(IFConn conn, uint destid, uint srcid, uint mask, SENSE_CONFIG cfg)
        {
            (conn as FConn)?.Send(KIND.SENSE, destid, srcid, 0, 0, mask, (byte)cfg, null);
        }
        #endregion

        /// <summary>
        /// 在 PollModule 线程处理收到的一帧
        /// </summary>
        internal void Dispatch(FConn conn, KIND kind, uint destid, uint srcid, uint magic, ushort id, uint mask, byte cfg, byte[] data)
        {
            // Looked up before the switch because CALL_REPLY must still remove its pending entry
            // when no object matches; SENSE ignores the result and records the subscription even
            // for an ID with no object.
            FObj obj = Find(destid);
            switch (kind)
            {
                case KIND.SENSE:
                    lock (senses)
                    {
                        var key = Tuple.Create(conn, destid, srcid);
                        senses.TryGetValue(key, out uint old);
                        // Example: old mask 0x5 with ADD 0x2 becomes 0x7, then REPORT_DISABLE 0x1
                        // leaves 0x6. A key cleared to 0 stays stored but matches no push.
                        senses[key] = (SENSE_CONFIG)cfg == SENSE_CONFIG.REPORT_DISABLE ? old & ~mask : old | mask;
                    }
                    return;
                case KIND.CALL_REPLY:
                    Tuple<object, object> pending;
                    lock (pendingCalls)
                    {
                        // Unknown or already answered magic numbers are dropped, so a duplicate
                        // reply reaches no callback.
                        if (!pendingCalls.TryGetValue(magic, out pending))
                            return;
                        pendingCalls.Remove(magic);
                    }
                    obj?.PushCallFunction(conn, srcid, magic, id, data, pending.Item1, pending.Item2);
                    return;
            }
            if (obj == null)
                return;
            switch (kind)
            {
                case KIND.GET:
                    obj.GetValue(conn, srcid, id, out byte[] infodata);
                    // Source and destination are swapped so the reply is addressed to the asking
                    // object.
                    if (infodata != null)
                        conn.Send(KIND.GET_REPLY, srcid, destid, 0, id, 0, 0, infodata);
                    break;
                case KIND.GET_REPLY:
                    obj.PushGetValue(conn, srcid, id, data);
                    break;
                case KIND.SET:
                    obj.SetValue(conn, srcid, id, data);
                    break;
                case KIND.CALL:
                    obj.CallFunction(conn, srcid, magic, id, data);
                    break;
                case KIND.PUSH:
                    obj.PushInfo(conn, srcid, id, data);
                    break;
            }
        }
    }

    /// <summary>
    /// 一个 TCP 连接. 帧: [长度 int32][类型 u8][dest u32][src u32][magic u32][id u16][mask u32][cfg u8][数据长度 int32, -1 为 null][数据]
    /// 客户端的连接断开后每秒重连
    /// </summary>
    class FConn : IFConn
    {
        FObjSys objSys;
        Func<IPEndPoint> getRemoteEP;
        Socket socket;
        object sendLock = new object();

        public bool IsConnected { get; private set; }

        /// <summary>
        /// 服务端接受的连接
        /// </summary>
        public FConn(FObjSys objSys, Socket socket)
        {
            this.objSys = objSys;
            this.socket = socket;
            IsConnected = true;
        }

        /// <summary>
        /// 客户端连接, 地址每次连接时读取
        /// </summary>
        public FConn(FObjSys objSys, Func<IPEndPoint> getRemoteEP)
        {
            this.objSys = objSys;
            this.getRemoteEP = getRemoteEP;
        }

        /// <summary>
        /// Server side: one receive pass with no reconnection; when it ends, the connection's
        /// subscriptions are removed on the poll thread.
        /// </summary>
        public void StartReceive()
        {
            Thread thread = new Thread(() =>
            {
                Receive();
                PollModule.Current.Post(() => objSys.RemoveSenses(this));
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Client side: a background loop connects, receives until the link drops, then waits one
        /// second and tries again; a null endpoint or a failed connect also just waits one second.
        /// </summary>
        public void StartClient()
        {
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint ep = getRemoteEP();
                    if (ep != null)
                    {
                        try
                        {
                            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            s.Connect(ep);
                            // The socket is assigned before IsConnected becomes true, so any Send
                            // that sees true finds the new socket.
                            socket = s;
                            IsConnected = true;
                            //等客户端处理完通知, 再改变连接状态
                            PollModule.Current.Dispatcher.Invoke(new Action(NotifyClients));
                            Receive();
                            // Receive has already set IsConnected to false, so this second
                            // notification tells each client of the disconnect.
                            PollModule.Current.Dispatcher.Invoke(new Action(NotifyClients));
                        }
                        catch (SocketException)
                        {
                        }
                    }
                    Thread.Sleep(1000);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        void NotifyClients()
        {
            foreach (var client in objSys.ClientsOf(this))
                client.ConnectNotify(this);
        }

        /// <summary>
        /// Runs on the connection's thread until any read or socket error, including the peer
        /// closing; it then marks the connection down and closes the socket, so later Send calls
        /// return at once.
        /// </summary>
        void Receive()
        {
            try
            {
                BinaryReader reader = new BinaryReader(new NetworkStream(socket));
                while (true)
                {
                    int len = reader.ReadInt32();
                    // The whole frame is read by its length prefix before parsing from memory, so
                    // the stream stays aligned at the next frame's prefix.
                    BinaryReader frame = new BinaryReader(new MemoryStream(reader.ReadBytes(len)));
                    var kind = (FObjSys.KIND)frame.ReadByte();
                    uint destid = frame.ReadUInt32();
                    uint srcid = frame.ReadUInt32();
                    uint magic = frame.ReadUInt32();
                    ushort id = frame.ReadUInt16();
                    uint mask = frame.ReadUInt32();
                    byte cfg = frame.ReadByte();
                    int dlen = frame.ReadInt32();
                    // A length of -1 restores a null payload, keeping null and empty arrays
                    // distinct across the wire.
                    byte[] data = dlen < 0 ? null : frame.ReadBytes(dlen);
                    // The values are locals of this iteration, so each posted closure keeps its
                    // own frame; handling happens on the poll thread in receive order.
                    PollModule.Current.Post(() => objSys.Dispatch(this, kind, destid, srcid, magic, id, mask, cfg, data));
                }
            }
            catch (Exception)
            {
                //连接断开
            }
            IsConnected = false;
            socket.Close();
        }

        public void Send(FObjSys.KIND kind, uint destid, uint srcid, uint magic, ushort id, uint mask, byte cfg, byte[] data)
        {
            // Frames for a down connection are dropped without error; nothing holds them for after
            // a reconnect.
            if (!IsConnected)
                return;
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            // Placeholder for the length prefix, overwritten below once the size is known.
            writer.Write(0);
            writer.Write((byte)kind);
            writer.Write(destid);
            writer.Write(srcid);
            writer.Write(magic);
            writer.Write(id);
            writer.Write(mask);
            writer.Write(cfg);
            writer.Write(data == null ? -1 : data.Length);
            if (data != null)
                writer.Write(data);
            byte[] buf = ms.ToArray();
            // The prefix counts everything after itself. Example: null data gives a 24-byte header
            // (1+4+4+4+2+4+1+4), so buf is 28 bytes and the prefix is 24.
            BitConverter.GetBytes(buf.Length - 4).CopyTo(buf, 0);
            try
            {
                // Several threads may send on one connection, and the lock keeps two frames' bytes
                // from interleaving on the socket.
                lock (sendLock)
                    socket.Send(buf);
            }
            catch (Exception)
            {
                //连接断开, 由接收线程处理
            }
        }
    }
}
