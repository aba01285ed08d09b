/*
 * Implements a Modbus TCP client that sends requests for function codes 0x01, 0x03, 0x05, 0x0F and
 * 0x10 over one TCPCConn. It pairs each reply with its request by transaction ID. Every Do_ method
 * checks the pending count against MaxConCurrTrans, builds a big-endian request body, and records
 * a Transaction holding a reply handler in the shared Transactions list before sending. Received
 * bytes come back through ParsePacketInClient, which cuts them into frames for ParsePacket.
 * ParsePacket finds the pending entry with the same ID and runs its handler, which removes the
 * entry and passes any decoded result to the caller's callback.
 */
using Misc;
using LANROTEC.TCPManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;

namespace LANROTEC.Modbus
{
    /// <summary>
    /// Raises PropertyChanged for MaxConCurrTrans when its value really changes, and for
    /// IsConnected each time the connection reports a connect.
    /// </summary>
    public class ClientTCP : IModbusClient,INotifyPropertyChanged
    {
        /// <summary>
        /// Created in the constructor with ParsePacketInClient as its receive parser; every request
        /// frame leaves through its SendPacket.
        /// </summary>
        TCPCConn mTCPCConn;

        /// <summary>
        /// Upper bound on pending transactions. At the default of 1, a second request is refused
        /// with TOO_MUCH_TRANS until the first one's reply has been handled or a connect clears the
        /// list.
        /// </summary>
        private int maxConCurrTrans = 1;
        public int MaxConCurrTrans
        {
            set
            {
                // Equal values return early, so listeners hear only of real changes, and the
                // constructor's assignment of 1 raises nothing.
                if (maxConCurrTrans == value)
                    return;
                maxConCurrTrans = value;
                NotifyPropertyChanged("MaxConCurrTrans");
            }
            get { return maxConCurrTrans; }
        }
        /// <summary>
        /// Written into the unitid of every outgoing frame. The constructor replaces this default
        /// with its unitid argument, and a later change affects only frames sent after it.
        /// </summary>
        public byte UnitID = 1;

        /// <summary>
        /// Number of requests still waiting for a reply; this is the same figure that every Do_
        /// method compares with MaxConCurrTrans.
        /// </summary>
        public int ConCurrTrans
        {
            get { return Transactions.Count(); }
        }

        /// <summary>
        /// Pending requests, shared by the Do_ methods that add to it and the reply path that
        /// removes from it. An entry leaves only when a reply with its ID is handled, when an
        /// exception reply for its ID arrives, or when a new connection clears the list. Nothing
        /// here expires an entry by time.
        /// </summary>
        List<Transaction> Transactions =new List<Transaction>();

        /// <summary>
        /// Last transaction ID handed out. GetFreeTranID increments before returning, so the first
        /// request carries 13.
        /// </summary>
        ushort tranid = 12;

        /// <summary>
        /// Raised with the whole reply frame when the device answers with a function code that has
        /// bit 7 set, which is a Modbus exception reply.
        /// </summary>
        public event Action<Pack_Proto> ErrorEvent;

        /// <summary>
        /// One outstanding request: its ID, the caller's callback and state, and the closure that
        /// decodes the matching reply.
        /// </summary>
        class Transaction
        {
            public ushort tranid;

            /// <summary>
            /// 带返回结果的委托
            /// </summary>
            public object AsyncDelegate;
            /// <summary>
            /// Handed back unchanged as the last callback argument, so a caller can tell its own
            /// requests apart.
            /// </summary>
            public object AsyncState;

            /// <summary>
            /// 解析传出包的函数
            /// </summary>
            public Action<Pack_Proto> ParsePacket;
        }
        
        /// <summary>
        /// 连接是否已经成功执行上
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Reads the connection's state directly; nothing is cached in this class.
                return mTCPCConn.IsConnected;
            }
        }

        

        /// <summary>
        /// Uses 502, the registered Modbus TCP port, and unit ID 1 through the chained
        /// constructors.
        /// </summary>
        public ClientTCP(IPAddress ip) :
            this(new IPEndPoint(ip, 502))
        {
            
        }
        /// <summary>
        /// Defaults the unit ID to 1.
        /// </summary>
        public ClientTCP(IPEndPoint ep) :
            this(ep,1)
        {
            
        }

        /// <summary>
        /// 初始化连接
        /// </summary>
        /// <param name="ep"></param>
        /// <param name="unitid"></param>
        public ClientTCP(IPEndPoint ep,byte unitid)
        {
            // Passing ParsePacketInClient here is what links bytes from the device to the pending
            // Transactions.
            mTCPCConn = new TCPCConn(ep, ParsePacketInClient);
            mTCPCConn.Enable = true;
            ///m连接上远端之后赋值
            mTCPCConn.ConnectEvent+=new Action<TCPConn>(mTCPCConn_ConnectEvent);

            // Limits the client to one request in flight. Raise MaxConCurrTrans after construction
            // to allow several requests to be pending at once.
            MaxConCurrTrans = 1;
            UnitID = unitid;
        }

        /// <summary>
        /// 连接到设备上
        /// </summary>
        /// <param name="obj"></param>
        void mTCPCConn_ConnectEvent(TCPConn obj)
        {
            /*
             * 清除缓存中剩余的事物
             */
            Transactions.Clear();

            // The list is cleared first, so entries from an earlier connection can no longer match
            // replies and no longer occupy slots under MaxConCurrTrans. Only after that are
            // bindings told to re-read IsConnected.
            NotifyPropertyChanged("IsConnected");
        }

        /// <summary>
        /// 192.168.1.12:502
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return mTCPCConn.RemoteEP.ToString();
        }

        /*
         * 解析设备回发
         */
        int ParsePacketInClient(TCPConn conn, byte[] inBuf)
        {
            // len counts the bytes consumed so far, and each successful TryParse adds one frame's
            // size. When TryParse fails, the method returns the offset where that frame starts.
            // For example, a 12-byte frame followed by an unparsable remainder returns 12. The
            // do-while runs once even for an empty buffer, leaving the outcome to TryParse.
            int len = 0;
            do
            {
                Pack_Proto p = new Pack_Proto();
                
                int count;
                if (!p.TryParse(inBuf, len, inBuf.Length, out count))
                {
                    return len;
                }
                // Frames are dispatched in arrival order, and each one is handled before the
                // offset moves past it.
                ParsePacket(conn, p);
                len += count;
            }
            while (len < inBuf.Length);

            return len;
        }

        /// <summary>
        /// 把解析出来的ModbusTCP包从传出去
        /// </summary>
        /// <param name="p"></param>
        void ParsePacket(TCPConn conn,Pack_Proto p)
        {
            /*
             * 对出错的无返回包处理
             */
            if (MyBase.CHECKBIT(p.func, 7))
            {
                // An exception reply raises ErrorEvent and deletes every pending entry with that
                // ID. The lookup below then finds nothing, so the request's own callback never
                // runs.
                if (ErrorEvent != null)
                    ErrorEvent(p);
                Transactions.RemoveAll(_t => _t.tranid == p.tranid);
            }


            ///从事物队列中找到匹配的事物
            var trans = from _t in Transactions where _t.tranid == p.tranid select _t;
            // The query is evaluated here and again by First. With no pending entry for this ID
            // (already handled, cleared on connect, or never sent), the reply is dropped.
            if (trans.Count() <= 0)
                return;
            ///取最先放入的事物
            Transaction t = trans.First();
            // Every handler ignores a reply whose function code differs from its request's, but
            // the RemoveAll below still discards the entry, so that reply ends the transaction
            // without a callback. When the handler accepts the reply, it has already removed its
            // own entry.
            t.ParsePacket(p);
            ///解析成功之后，把事物从缓存队列中移除
            Transactions.RemoveAll(_t => _t.tranid == p.tranid);
        }

        /// <summary>
        /// 事物ID是顺序增加的
        /// </summary>
        /// <returns></returns>
        ushort GetFreeTranID()
        {
            // ushort arithmetic wraps from 65535 to 0 without an exception, so IDs repeat after
            // 65536 requests.
            tranid++;
            return tranid;
        }

        /// <summary>
        /// 读线圈寄存器
        /// 0X01
        /// 保持寄存器可以同步返回线圈寄存器的结果
        /// </summary>
        /// <param name="addr">起始地址</param>
        /// <param name="cnt">连续读取的个数</param>
        /// <param name="AsyncDelegate">外部调用的回调函数，把结果返回给外部函数</param>
        /// <param name="AsyncState">异步对象的引用</param>
        /// <returns></returns>
        public ModbusClient_Errno Do_01(ushort addr, ushort cnt, Action<bool[], object> AsyncDelegate, object AsyncState)
        {

            // Checked before anything else, so a refused call adds no entry and uses no
            // transaction ID. The same check opens every Do_ method.
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;

            List<byte> lcontent = new List<byte>();

            /*
             * 读线圈寄存器包内容
             */
            lcontent.AddRange(COMMON.GetBytes_Big_endian(addr));
            // The body is the start address followed by the quantity, each as two bytes with the
            // most significant byte first. For example, addr 0x0010 with cnt 10 gives 00 10 00 0A.
            lcontent.AddRange(COMMON.GetBytes_Big_endian(cnt));

            /**
             * 该事物被解析时，将执行的函数
             * 从设备的解析出bool数组，也就是设备对线圈寄存器数据的描述
             */
            Transaction trans = new Transaction();
            // The ID is fixed before the entry is added and sent, and the same value goes into the
            // frame; ParsePacket relies on this to find the entry.
            trans.tranid = GetFreeTranID();
            trans.AsyncDelegate = AsyncDelegate;
            trans.AsyncState = AsyncState;
            // Runs from ParsePacket when a reply with this ID arrives. It captures trans and cnt,
            // so it knows how many coils were requested.
            trans.ParsePacket = (p) =>
            {
                if (p.func != 0x01)
                    return;
                ///设备的响应包
                List<bool> r_dat = new List<bool>();
                // buf[0] is the reply's byte count. It is clamped to the number of bytes actually
                // present after it, so the loop cannot index past the end of buf.
                int cnt_of_bytes_followed = p.buf.Count() > 0 ? p.buf[0] : 0;
                cnt_of_bytes_followed = Math.Min(cnt_of_bytes_followed, p.buf.Count() - 1);
                int idx_of_buf = 1;
                for (int i = 0; i < cnt_of_bytes_followed; i++)
                {
                    // Coils are taken least significant bit first. For example, cnt 10 with data
                    // bytes 0x05, 0x02 yields true, false, true, then five false, then false,
                    // true, and stops at ten values.
                    for (int j = 0; j < 8; j++)
                    {
                        /*
                         * 发送方，线圈0地址对应bit0
                         * 
                         */
                        if (MyBase.CHECKBIT(p.buf[idx_of_buf], j))
                            r_dat.Add(true);
                        else
                            r_dat.Add(false);

                        // Setting i to the limit ends the outer loop after this byte, so padding
                        // bits in the last byte are not returned. The array can still be shorter
                        // than cnt when the reply carries fewer bytes.
                        if (r_dat.Count() >= cnt)  ///cnt 做为外部调用的参数被执行，可以读到cnt的值
                        {
                            /*
                             *  如果提前结束。不设置为cnt_of_bytes_followed会引起循环
                             */
                            i = cnt_of_bytes_followed;
                            break;
                        }
                    }
                    idx_of_buf++;
                }
                // The entry is removed before the callback runs, so the callback can issue a new
                // request even with MaxConCurrTrans at 1.
                Transactions.Remove(trans);
                ((Action<bool[], object>)trans.AsyncDelegate)(r_dat.ToArray(), trans.AsyncState);
            };
            ///把事物加入到缓存队列中
            Transactions.Add(trans);
            ///把数据打包成合法的modubTCP包
            mTCPCConn.SendPacket(
                new Pack_Proto
                {
                    tranid = trans.tranid,
                    unitid = UnitID,
                    func = 0x01,
                    buf = lcontent.ToArray()
                }.ToBytes()
                );
            // OK only means the frame was handed to SendPacket; the data arrives later through
            // AsyncDelegate.
            return ModbusClient_Errno.OK;
        }

        /// <summary>
        /// 读保持寄存器
        /// 0X03
        /// 保持寄存器可以同步返回线圈寄存器的结果
        /// </summary>
        /// <param name="addr">起始地址</param>
        /// <param name="cnt">连续读取的个数</param>
        /// <param name="AsyncDelegate">外部调用的回调函数，把结果返回给外部函数</param>
        /// <param name="AsyncState">异步对象的引用</param>
        /// <returns></returns>
        public ModbusClient_Errno Do_03(ushort addr, ushort cnt, Action<ushort[], object> AsyncDelegate, object AsyncState)
        {

            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;

            List<byte> lcontent = new List<byte>();

            /*
             * 读保持寄存器包内容
             */
            lcontent.AddRange(COMMON.GetBytes_Big_endian(addr));
            lcontent.AddRange(COMMON.GetBytes_Big_endian(cnt));

            /**
             * 该事物被解析时，将执行的函数
             * 从设备的解析出ushort数组，也就是设备对寄存器数据的描述
             */
            Transaction trans = new Transaction();
            trans.tranid = GetFreeTranID();
            trans.AsyncDelegate = AsyncDelegate;
            trans.AsyncState = AsyncState;
            trans.ParsePacket = (p) =>
            {
                ///过滤非此类的包
                ///数据交换是全双工的
                if (p.func != 0x03)
                    return; 
                ///设备的响应包
                List<ushort> r_dat = new List<ushort>();
                
                int idx_of_buf = 1;
                // Skips the byte count in buf[0] and reads big-endian pairs while two bytes
                // remain, ignoring any odd trailing byte. For example, buf 04 00 0A 01 02 yields
                // {10, 258}. The number of values follows the reply's length, not cnt.
                while (idx_of_buf + 1 < p.buf.Count())
                {
                    r_dat.Add(COMMON.ToUInt16_Big_endian(p.buf, idx_of_buf));
                    idx_of_buf += 2;
                }
                Transactions.Remove(trans);
                ((Action<ushort[], object>)trans.AsyncDelegate)(r_dat.ToArray(), trans.AsyncState);
            };
            ///把事物加入到缓存队列中
            Transactions.Add(trans);
            ///把数据打包成合法的modubTCP包
            mTCPCConn.SendPacket(
                new Pack_Proto
                {
                    tranid = trans.tranid,
                    unitid = UnitID,
                    func = 0x03,
                    buf = lcontent.ToArray()
                }.ToBytes()
                );
            return ModbusClient_Errno.OK;
        }

        /// <summary>
        /// 写单个线圈寄存器
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="dat"></param>
        /// <returns></returns>
        public ModbusClient_Errno Do_05(ushort addr, bool dat)
        {
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;
            List<byte> lcontent = new List<byte>();

            /*
             * 写线圈寄存器包内容
             */
            lcontent.AddRange(COMMON.GetBytes_Big_endian(addr));
            // On is sent as FF 00 and off as 00 00, the two values Modbus defines for a
            // single-coil write.
            if (dat)
                lcontent.Add(0xFF);
            else
                lcontent.Add(0x00);
            lcontent.Add(0);
            /**
             * 该事物被解析时，将执行的函数
             */
            Transaction trans = new Transaction();
            trans.tranid = GetFreeTranID();
            /*
             * 写一个线圈，不用关心设备的描述
             */
            trans.AsyncDelegate = null;
            trans.AsyncState = null;
            // Without a callback, this handler only frees the slot. An exception reply for this
            // request surfaces only through ErrorEvent.
            trans.ParsePacket = (p) =>
            {
                if (p.func != 0x05)
                    return;
                /*
                 * 写一个线圈，不用关心设备的描述
                 */
                Transactions.Remove(trans);
            };
            ///把事物加入到缓存队列中
            Transactions.Add(trans);
            ///把数据打包成合法的modubTCP包
            mTCPCConn.SendPacket(
                new Pack_Proto
                {
                    tranid = trans.tranid,
                    unitid = UnitID,
                    func = 0x05,
                    buf = lcontent.ToArray()
                }.ToBytes()
                );
            return ModbusClient_Errno.OK;
        }

        /// <summary>
        /// 异步方式写单个线圈
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="dat"></param>
        /// <param name="AsyncDelegate"></param>
        /// <param name="AsyncState"></param>
        /// <returns></returns>
        public ModbusClient_Errno Do_05(ushort addr, bool dat, Action<Object> AsyncDelegate, object AsyncState)
        {
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;
            
            List<byte> lcontent = new List<byte>();

            /*
             * 写线圈寄存器包内容
             */
            lcontent.AddRange(COMMON.GetBytes_Big_endian(addr));
            if(dat)
                lcontent.Add(0xFF);
            else
                lcontent.Add(0x00);               
            lcontent.Add(0);

            Transaction trans = new Transaction();
            trans.tranid = GetFreeTranID();
            trans.AsyncDelegate = AsyncDelegate;
            trans.AsyncState = AsyncState;
            // Sends the same request as the overload above; here the reply invokes AsyncDelegate
            // with AsyncState alone, as a sign that the device answered.
            trans.ParsePacket = (p) =>
            {
                if (p.func != 0x05)
                    return;

                Transactions.Remove(trans);
                ((Action<object>)trans.AsyncDelegate)(trans.AsyncState);
            };
            ///把事物加入到缓存队列中
            Transactions.Add(trans);
            ///把数据打包成合法的modubTCP包
            mTCPCConn.SendPacket(
                new Pack_Proto
                {
                    tranid = trans.tranid,
                    unitid = UnitID,
                    func = 0x05,
                    buf = lcontent.ToArray()
                }.ToBytes()
                );
            return ModbusClient_Errno.OK;
        }

        /// <summary>
        /// 写多个线圈寄存器
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        public ModbusClient_Errno Do_0F(ushort addr, bool[] datas)
        {
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;
            List<byte> lcontent = new List<byte>();

            /*
             * 写线圈寄存器包内容
             */
            lcontent.AddRange(COMMON.GetBytes_Big_endian(addr));
            lcontent.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));
            // The byte count is the coil count rounded up to whole bytes, so 10 coils give 2.
            lcontent.Add((byte)Math.Ceiling(datas.Count() / 8.0));
            byte bt = 0;
            int bit_in_byte = 0;
            // Packs eight coils per byte with datas[0] in bit 0, and appends each byte as soon as
            // its eighth bit has been set.
            for (int i = 0; i < datas.Count(); i++)
            {
                /*
                 * 发送方，线圈0地址对应bit0
                 * 
                 */
                if (datas[i]) //地址的编号是从0x开始的
                    MyBase.SIGNBIT(ref bt, bit_in_byte);
                
                bit_in_byte++;
                if (bit_in_byte == 8)
                {
                    lcontent.Add(bt);
                    bt = 0;
                    bit_in_byte = 0;
                }
            }
            // Appends a partly filled last byte. For 10 coils, datas[8] and datas[9] land in bits
            // 0 and 1 of the second byte, and the remaining bits stay 0.
            if (bit_in_byte != 0)
                lcontent.Add(bt);
            /**
             * 该事物被解析时，
             */
            Transaction trans = new Transaction();
            trans.tranid = GetFreeTranID();
            /*
             * 写多个线圈，不用关心设备的描述
             */
            trans.AsyncDelegate = null;
            trans.AsyncState = null;
            // Only frees the pending slot; the address and quantity echoed in the reply are not
            // compared.
            trans.ParsePacket = (p) =>
            {
                /*
                 * 其它的包都不管
                 */
                if (p.func != 0x0F)
                    return;
                /*
                 * 写多个线圈，不用关心设备的描述
                 */
                Transactions.Remove(trans);
            };
            ///把事物加入到缓存队列中
            Transactions.Add(trans);
            ///把数据打包成合法的modubTCP包
            mTCPCConn.SendPacket(
                new Pack_Proto
                {
                    tranid = trans.tranid,
                    unitid = UnitID,
                    func = 0x0F,
                    buf = lcontent.ToArray()
                }.ToBytes()
                );
            return ModbusClient_Errno.OK;
        }

        /// <summary>
        /// 异步方式写多个线圈
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="datas"></param>
        /// <param name="AsyncDelegate"></param>
        /// <param name="AsyncState"></param>
        /// <returns></returns>
        public ModbusClient_Errno Do_0F(ushort addr, bool [] datas, Action<Object> AsyncDelegate, object AsyncState)
        {
            // Builds the same body as the overload without a callback; only the reply handling
            // differs.
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;

            List<byte> lcontent = new List<byte>();

            /*
             * 写线圈寄存器包内容
             */
            lcontent.AddRange(COMMON.GetBytes_Big_endian(addr));
            lcontent.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));
            lcontent.Add((byte)Math.Ceiling(datas.Count() / 8.0));
            byte bt = 0;
            int bit_in_byte = 0;
            for (int i = 0; i < datas.Count(); i++)
            {
                /*
                 * 发送方，线圈0地址对应bit0
                 * 
                 */
                if (datas[i]) //地址的编号是从0x开始的
                    MyBase.SIGNBIT(ref bt, bit_in_byte);

                bit_in_byte++;
                if (bit_in_byte == 8)
                {
                    lcontent.Add(bt);
                    bt = 0;
                    bit_in_byte = 0;
                }
            }
            if (bit_in_byte != 0)
                lcontent.Add(bt);
            /**
             * 该事物被解析时，
             */
            Transaction trans = new Transaction();
            trans.tranid = GetFreeTranID();
            trans.AsyncDelegate = AsyncDelegate;
            trans.AsyncState = AsyncState;
            // Calls AsyncDelegate after removing the entry, so the slot is already free when the
            // callback runs.
            trans.ParsePacket = (p) =>
            {
                /*
                 * 其它的包都不管
                 */
                if (p.func != 0x0F)
                    return;
                /*
                 * 写多个线圈包发送成功
                 */
                Transactions.Remove(trans);
                ((Action<object>)trans.AsyncDelegate)(trans.AsyncState);
            };
            ///把事物加入到缓存队列中
            Transactions.Add(trans);
            ///把数据打包成合法的modubTCP包
            mTCPCConn.SendPacket(
                new Pack_Proto
                {
                    tranid = trans.tranid,
                    unitid = UnitID,
                    func = 0x0F,
                    buf = lcontent.ToArray()
                }.ToBytes()
                );
            return ModbusClient_Errno.OK;
        }

        /// <summary>
        /// 写多个双字节寄存器
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        public ModbusClient_Errno Do_10(ushort addr, ushort[] datas)
        {
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;

            List<byte> lcontent = new List<byte>();

            /*
             * 写寄存器包内容
             */
            lcontent.AddRange(COMMON.GetBytes_Big_endian(addr));
            lcontent.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));
            // Two bytes per register. For example, datas {0x1234, 0x0001} produce quantity 00 02,
            // byte count 04, then 12 34 00 01.
            lcontent.Add((byte)(datas.Count()*2));

            for (int i = 0; i < datas.Count(); i++)
            {
                lcontent.AddRange(COMMON.GetBytes_Big_endian(datas[i]));
            }
            /**
             * 该事物被解析时，
             */
            Transaction trans = new Transaction();
            trans.tranid = GetFreeTranID();
            /*
             * 写多个寄存器，不用关心设备的描述
             */
            trans.AsyncDelegate = null;
            trans.AsyncState = null;
            // Only frees the pending slot; the fields echoed in the reply are not compared.
            trans.ParsePacket = (p) =>
            {
                /*
                 * 其它的包都不管
                 */
                if (p.func != 0x10)
                    return;
                /*
                 * 写多个双字节寄存器，不用关心设备的描述
                 */
                Transactions.Remove(trans);
            };
            ///把事物加入到缓存队列中
            Transactions.Add(trans);
            ///把数据打包成合法的modubTCP包
            mTCPCConn.SendPacket(
                new Pack_Proto
                {
                    tranid = trans.tranid,
                    unitid = UnitID,
                    func = 0x10,
                    buf = lcontent.ToArray()
                }.ToBytes()
                );
            return ModbusClient_Errno.OK;
        }

        /// <summary>
        /// 异步方式写多个双字节寄存器
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="datas"></param>
        /// <param name="AsyncDelegate"></param>
        /// <param name="AsyncState"></param>
        /// <returns></returns>
        public ModbusClient_Errno Do_10(ushort addr, ushort [] datas,Action<Object> AsyncDelegate, object AsyncState)
        {
            // Same body as the overload without a callback; the handler below also invokes
            // AsyncDelegate with AsyncState.
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;
            List<byte> lcontent = new List<byte>();

            /*
             * 写寄存器包内容
             */
            lcontent.AddRange(COMMON.GetBytes_Big_endian(addr));
            lcontent.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));
            lcontent.Add((byte)(datas.Count() * 2));

            for (int i = 0; i < datas.Count(); i++)
            {
                lcontent.AddRange(COMMON.GetBytes_Big_endian(datas[i]));
            }
            /**
             * 该事物被解析时，
             */
            Transaction trans = new Transaction();
            trans.tranid = GetFreeTranID();
            trans.AsyncDelegate = AsyncDelegate;
            trans.AsyncState = AsyncState;
            trans.ParsePacket = (p) =>
            {
                /*
                 * 其它的包都不管
                 */
                if (p.func != 0x10)
                    return;
                /*
                 * 写多个双字节寄存器包发送成功
                 */
                Transactions.Remove(trans);
                ((Action<object>)trans.AsyncDelegate)(trans.AsyncState);
            };
            ///把事物加入到缓存队列中
            Transactions.Add(trans);
            ///把数据打包成合法的modubTCP包
            mTCPCConn.SendPacket(
                new Pack_Proto
                {
                    tranid = trans.tranid,
                    unitid = UnitID,
                    func = 0x10,
                    buf = lcontent.ToArray()
                }.ToBytes()
                );
            return ModbusClient_Errno.OK;
        }

        /// <summary>
        /// Returns without doing anything when nothing has subscribed, as is the case during
        /// construction.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        /// <summary>
        /// 属性变化时向外部通知
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
