/*
 * Talks Modbus TCP to one device over a single socket, with read coils (0x01), read holding
 * registers (0x03), write single coil (0x05), write multiple coils (0x0F) and write multiple
 * registers (0x10). Each Do_ method packs its request fields big-endian into a Pack_Proto with a
 * new transaction id and UnitID. TranExecute then sends it and reads until a whole reply parses.
 * Connect, Close and TranExecute all lock on this object, so only one transaction runs at a time.
 * A send or receive failure closes the socket and clears IsConnected, and Connect must succeed
 * again before further calls work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using Misc;
using FObjBase;

namespace LANROTEC.Modbus.WithThread
{
    public class ClientTCP : INotifyPropertyChanged, IModbusClient
    {
        /// <summary>
        /// Unit identifier copied into every request.
        /// </summary>
        public byte UnitID = 1;
        /// <summary>
        /// Used as the socket receive timeout at the start of each transaction, so a change takes
        /// effect on the next request; the default is six seconds.
        /// </summary>
        public TimeSpan Timeout
        {
            get { return tTimeout; }
            set
            {
                if (TimeSpan.Equals(tTimeout, value)) return;
                tTimeout = value;
                OnPropertyChanged(nameof(Timeout));
            }
        }
        TimeSpan tTimeout = TimeSpan.FromSeconds(6);
        /// <summary>
        /// Holds the text of the latest failure. Successful calls do not clear it.
        /// </summary>
        public string ErrMsg
        {
            get { return this.tErrMsg; }
            set
            {
                if (string.Equals(this.tErrMsg, value, StringComparison.Ordinal)) return;
                this.tErrMsg = value;
                OnPropertyChanged(nameof(ErrMsg));
            }
        }
        string tErrMsg;
        /// <summary>
        /// Set by Connect and cleared by Close or by any transaction that drops the socket.
        /// TranExecute refuses to run while it is false.
        /// </summary>
        public bool IsConnected
        {
            get { return this.tIsConnected; }
            set
            {
                if (object.Equals(this.tIsConnected, value)) return;
                this.tIsConnected = value;
                OnPropertyChanged(nameof(IsConnected));
            }
        }
        bool tIsConnected;

        /// <summary>
        /// The first id handed out is 13 because the counter is increased before it is returned; as
        /// a ushort it wraps from 65535 back to 0.
        /// </summary>
        private ushort tranid = 12;
        private ushort GetFreeTranID()
        {
            tranid++;
            return tranid;
        }
        public IPEndPoint RemoteEP
        {
            get { return this.tRemoteEP; }
            set
            {
                if (object.Equals(this.tRemoteEP, value)) return;
                this.tRemoteEP = value;
                OnPropertyChanged(nameof(RemoteEP));
            }
        }
        IPEndPoint tRemoteEP;
        #region 构造函数

        /// <summary>
        /// Only stores the endpoint; nothing connects until Connect is called.
        /// </summary>
        public ClientTCP(IPEndPoint ep)
        {
            RemoteEP = ep;
        }
        #endregion

        #region  建立/断开连接
        Socket sock;

        /// <summary>
        ///  建立TCP连接
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            lock (this)
            {
                if (IsConnected) return true;
                // A new socket is created on each attempt because a closed socket cannot connect
                // again.
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    sock.Connect(RemoteEP);
                    IsConnected = true;
                    return true;
                }
                catch (Exception ex)
                {
                    // A failure is reported through ErrMsg and the return value, and no exception
                    // leaves the method.
                    ErrMsg = ex.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// 断开TCP连接
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                // Does nothing when already disconnected.
                if (!IsConnected) return;
                sock.Close();
                IsConnected = false;
            }
        }
        #endregion


        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="request"></param>
        /// <param name="reponse"></param>
        /// <returns></returns>
        private bool TranExecute(Pack_Proto request, out Pack_Proto reponse)
        {
            bool mustshutdown = false;
            reponse = new Pack_Proto();
            if (!IsConnected)
                return false;
            lock (this)
            {
                // Checked again inside the lock because another thread may have dropped the
                // connection while this one waited.
                if (!IsConnected)
                {
                    return false;
                }
                try
                {
                    sock.Send(request.ToBytes());
                }
                catch (Exception ex)
                {
                    ErrMsg = ex.Message;
                    // After a failed send the connection is dropped and must be opened again with
                    // Connect.
                    sock.Close();
                    IsConnected = false;
                    return false;
                }
                // Reply bytes build up here across Receive calls, in a buffer as large as the
                // socket's receive buffer.
                byte[] buf_rx = new byte[sock.ReceiveBufferSize];


                sock.ReceiveTimeout = (int)Timeout.TotalMilliseconds;
                int rxlen = 0;
                while (true)
                {
                    int left = buf_rx.Length - rxlen;
                    // A full buffer that still holds no complete packet is handled like a timeout
                    // and drops the connection.
                    if (left <= 0)
                    {
                        //关闭连接
                        ErrMsg = "TimeOut";
                        mustshutdown = true;
                        break;
                    }
                    int get_rxlen = 0;
                    // When no data comes within Timeout, Receive throws a SocketException, which
                    // ends the loop and drops the connection.
                    try
                    {
                        get_rxlen = sock.Receive(buf_rx, rxlen, left, SocketFlags.None);
                    }
                    catch (SocketException ex)
                    {
                        //关闭连接
                        ErrMsg = ex.Message;
                        mustshutdown = true;

                        break;

                    }
                    // Zero bytes received means the peer closed the connection.
                    if (get_rxlen == 0)
                    {
                        //关闭连接
                        ErrMsg = "TimeOut";
                        mustshutdown = true;
                        break;
                    }
                    rxlen += get_rxlen;
                    int startindex = -1;
                    // The whole buffer is parsed again from index 0 after each chunk; a false
                    // result means the frame is not complete yet, so another Receive follows.
                    if (!reponse.TryParse(buf_rx, 0, rxlen, out startindex))
                    //检测接收数据是否完整不完整时读取下一段数据.
                    {
                        continue;
                    }
                    else break;
                }
                // Every receive failure ends here: the socket is closed and IsConnected cleared,
                // so later calls fail until Connect succeeds.
                if (mustshutdown)
                {
                    sock.Close();
                    IsConnected = false;
                    return false;
                }

                return true;
            }
        }
        /// <summary>
        /// 读取线圈状态
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="cnt"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public bool Do_01(int addr, int cnt, out IEnumerable<bool> values)
        {
            values = null;
            List<byte> data = new List<byte>();
            // The request body is the start address and then the coil count, each as a big-endian
            // 16-bit value; the ushort cast keeps only the low 16 bits of each.
            data.AddRange(COMMON.GetBytes_Big_endian((ushort)addr)); //地址
            data.AddRange(COMMON.GetBytes_Big_endian((ushort)cnt)); //数量

            Pack_Proto request = new Pack_Proto()
            {
                tranid = this.GetFreeTranID(),
                unitid = this.UnitID,
                func = 0x01,
                buf = data.ToArray(),
            };


            Pack_Proto reponse;
            if (!TranExecute(request, out reponse))
                return false;
            // A Modbus exception reply carries the function code with its high bit set, so it also
            // fails here and only ErrMsg reports it.
            if (reponse.func != 0x01)
            {
                ErrMsg = "返回信息 reponse.func != 0x01";
                return false;
            }
            else
            {
                //返回值转换
                List<bool> temp = new List<bool>();
                // Byte count of the reply. Coil bits follow from index 1, eight per byte, read as
                // bits 0 to 7 of each byte.
                int blockcnt = reponse.buf[0];//数据块数量

                int byteindex = 1;
                for (int i = 0; i < blockcnt; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        if (MyBase.CHECKBIT(reponse.buf[byteindex], j))
                            temp.Add(true);
                        else
                            temp.Add(false);

                        // Stops once cnt values are collected and drops the padding bits of the
                        // last byte; setting i to blockcnt also ends the outer loop. Example: cnt
                        // 10 reads all 8 bits of the first byte and bits 0 and 1 of the second.
                        if (temp.Count() >= cnt)
                        {
                            i = blockcnt;
                            break;
                        }
                    }
                    byteindex += 1;
                }

                values = temp;
                return true;
            }
        }
        /// <summary>
        /// 读取保持寄存器
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="cnt"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public bool Do_03(int addr, int cnt, out IEnumerable<ushort> values)
        {
            values = null;

            List<byte> data = new List<byte>();
            data.AddRange(COMMON.GetBytes_Big_endian((ushort)addr)); //地址
            data.AddRange(COMMON.GetBytes_Big_endian((ushort)cnt)); //数量

            Pack_Proto request = new Pack_Proto()
            {
                tranid = this.GetFreeTranID(),
                unitid = this.UnitID,
                func = 0x03,
                buf = data.ToArray(),
            };


            Pack_Proto reponse;
            if (!TranExecute(request, out reponse))
                return false;
            if (reponse.func != 0x03)
            {
                ErrMsg = "返回信息 reponse.func != 0x03";
                return false;
            }
            else
            {
                //返回值转换
                List<ushort> temp = new List<ushort>();
                // Skips the byte count at index 0 and reads big-endian pairs to the end of buf;
                // three registers give a 7-byte buf read at 1, 3 and 5.
                for (int i = 1; i < reponse.buf.Count();)
                {
                    temp.Add(COMMON.ToUInt16_Big_endian(reponse.buf, i));
                    i += 2;
                }
                values = temp;
                return true;
            }
        }
        /// <summary>
        /// 写线圈
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="dat"></param>
        /// <returns></returns>
        public bool Do_05(int addr, bool dat)
        {
            List<byte> data = new List<byte>();
            data.AddRange(COMMON.GetBytes_Big_endian((ushort)addr)); //地址
            // On is sent as 0xFF00 and off as 0x0000, the two values that write single coil
            // accepts.
            if (dat)
            {
                data.Add(0xFF);
            }
            else
            {
                data.Add(0x00);
            }
            data.Add(0);//再写一个 byte 0



            Pack_Proto request = new Pack_Proto()
            {
                tranid = this.GetFreeTranID(),
                unitid = this.UnitID,
                func = 0x05,
                buf = data.ToArray(),
            };


            Pack_Proto reponse;
            if (!TranExecute(request, out reponse))
                return false;
            if (reponse.func != 0x05)
            {
                ErrMsg = "返回信息 reponse.func != 0x05";
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// 写多个线圈
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        public bool Do_0F(int addr, IEnumerable<bool> datas)
        {
            List<byte> data = new List<byte>();
            data.AddRange(COMMON.GetBytes_Big_endian((ushort)addr)); //地址
            // Coil count, then the byte count ceil(n/8): 10 coils need 2 data bytes.
            data.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));
            data.Add((byte)Math.Ceiling(datas.Count() / 8.0));//先写数据块数量

            byte t = 0;
            int ii = 0;//计数
            // Coils are packed eight per byte, each coil of a group going into bit position ii
            // through SIGNBIT.
            for (int i = 0; i < datas.Count(); i++)
            {
                if (datas.ElementAt(i))
                    MyBase.SIGNBIT(ref t, ii);
                ii++;
                if (ii == 8)
                {
                    data.Add(t);
                    t = 0;
                    ii = 0;
                }
            }
            // Adds a partly filled last byte; with 10 coils it holds the last two.
            if (ii != 0)
                data.Add(t);





            Pack_Proto request = new Pack_Proto()
            {
                tranid = this.GetFreeTranID(),
                unitid = this.UnitID,
                func = 0x0F,
                buf = data.ToArray(),
            };


            Pack_Proto reponse;
            if (!TranExecute(request, out reponse))
                return false;
            if (reponse.func != 0x0F)
            {
                ErrMsg = "返回信息 reponse.func != 0x0F";
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// 写多个寄存器
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        public bool Do_10(int addr, IEnumerable<ushort> datas)
        {
            List<byte> data = new List<byte>();
            data.AddRange(COMMON.GetBytes_Big_endian((ushort)addr)); //地址
            data.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));
            // The byte count is two per register, and each register follows big-endian.
            data.Add((byte)(datas.Count() * 2));//先写数据块数量
            for (int i = 0; i < datas.Count(); i++)
            {
                data.AddRange(COMMON.GetBytes_Big_endian(datas.ElementAt(i)));
            }


            Pack_Proto request = new Pack_Proto()
            {
                tranid = this.GetFreeTranID(),
                unitid = this.UnitID,
                func = 0x10,
                buf = data.ToArray(),
            };


            Pack_Proto reponse;
            if (!TranExecute(request, out reponse))
                return false;
            // Success means the reply carried the same function code.
            if (reponse.func != 0x10)
            {
                ErrMsg = "返回信息 reponse.func != 0x10";
                return false;
            }
            else
            {
                return true;
            }
        }





        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised from property setters only when a value changes.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
