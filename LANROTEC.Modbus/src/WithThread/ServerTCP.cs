/*
 * Runs a threaded Modbus TCP server. A listener task accepts connections and gives each socket a
 * Client with its own polling task. That task reads one request frame, dispatches on the function
 * code to a handler, and writes back either a normal or an exception reply. Handlers read and
 * write data only through the GetValue and SetValue delegates supplied at construction. Start and
 * Stop share the cts, IsRunning and clients state under locks, and a closing client removes itself
 * through its Closed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Net.Sockets;
using System.Threading;
using Misc;

namespace LANROTEC.Modbus.WithThread
{
    using static COMMON;

    public class ServerTCP: IModbusServer, INotifyPropertyChanged
    {
        /// <summary>
        /// Applied as the socket ReceiveTimeout for each Receive call in PullRequest, so the
        /// one-minute default becomes 60000 ms of idle time before a session ends.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(1);

        public IPEndPoint LocalEP { get; set; }

        /// <summary>
        /// Recomputed from clients.Count() under the clients lock on every add and every removal.
        /// </summary>
        public int ConnectedCnt { get; private set; }

        public bool IsRunning { get; set; }

        public string ErrMsg { get; set; }

        /// <summary>
        /// Read handlers get a start address and a freshly allocated array to fill, because that
        /// array's contents become the reply payload.
        /// </summary>
        public GetValueHander GetValue { get; private set; }

        /// <summary>
        /// Write handlers get the target address and an array already decoded from the request,
        /// with one element for single writes and n elements for multi-writes.
        /// </summary>
        public SetValueHander SetValue { get; private set; }

        Socket listen_socket;
        CancellationTokenSource cts;

        /// <summary>
        /// Shared between the listener task, each client task (through Client_Closed) and Stop, so
        /// every access locks on the list itself.
        /// </summary>
        List<Client> clients = new List<Client>();

        public ServerTCP(IPEndPoint ep, GetValueHander getValue, SetValueHander setValue)
        {
            LocalEP = ep;
            GetValue = getValue;
            SetValue = setValue;
        }

        #region 可操作入口

        /// <summary>
        /// The lock on this plus the IsRunning check makes repeated Start calls no-ops while
        /// running. A new token source is created per run so the listener can tell whether it still
        /// belongs to the current run.
        /// </summary>
        public void Start()
        {
            lock (this)
            {
                if (this.IsRunning == true) return;
                this.IsRunning = true;
                cts = new CancellationTokenSource();
                Task.Factory.StartNew(OnPoll_listen, cts.Token);
            }
        }
        /// <summary>
        /// Cancelling first and then closing the listening socket makes a blocked Accept throw,
        /// which ends the listener loop.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                if (this.IsRunning != true) return;
                cts.Cancel();
                listen_socket.Close();
                this.IsRunning = false;
          
                // Clients are taken one at a time under the list lock and closed outside it, so
                // the lock is held only briefly while client tasks may be removing themselves
                // concurrently.
                while (true)
                {
                    Client client;
                    lock (clients)
                    {
                        if (clients.Count() == 0)
                        {
                            break;
                        }
                        client = clients.First();
                        clients.Remove(client);
                    }

                    // Close raises Closed, which calls Client_Closed. That removal finds nothing,
                    // because the client was already taken out here, and it refreshes
                    // ConnectedCnt.
                    client.Close();
                }
            }
        }

        #endregion

        /// <summary>
        /// Owns one accepted socket and serves requests on it sequentially in a loop until a
        /// receive or send fails or it is cancelled.
        /// </summary>
        class Client
        {
            public Socket socket;
            public CancellationTokenSource cts;
            ServerTCP server;
            public Client(Socket socket, ServerTCP server)
            {
                this.socket = socket;
                this.server = server;
            }
            /// <summary>
            /// The token passed to StartNew only stops the task from starting if it is already
            /// cancelled. After that, the loop polls IsCancellationRequested itself.
            /// </summary>
            public void Start()
            {
                cts = new CancellationTokenSource();
                Task.Factory.StartNew(OnPoll_client, cts.Token);
            }

            #region 基础接收和发送

            /// <summary>
            /// Accumulates bytes into one buffer and retries TryParse over everything received so
            /// far, starting at index 0, until a full frame parses. If a frame never completes, the
            /// buffer eventually fills and the read fails.
            /// </summary>
            bool PullRequest(out Pack_Proto request)
            {
                byte[] recbuf = new byte[socket.ReceiveBufferSize];
                // A receive timeout surfaces as a SocketException, which the catch below turns
                // into a false return.
                socket.ReceiveTimeout = (int)server.Timeout.TotalMilliseconds;
                request = new Pack_Proto();

                int offset = 0;
                int residue, req_size, packlen;
                while (true)
                {
                    residue = recbuf.Length - offset;
                    if (!(residue > 0))
                    {
                        server.ErrMsg = "client error: rec to many!!!";
                        return false;
                    }

                    req_size = 0;
                    try
                    {
                        req_size = socket.Receive(recbuf, offset, residue, SocketFlags.None);
                    }
                    catch (SocketException e)
                    {
                        server.ErrMsg = "client error: " + e.Message;
                        return false;
                    }
                    // Receive returns 0 when the peer has shut down the connection. The session
                    // then ends with this message.
                    if (req_size == 0)
                    {
                        server.ErrMsg = "client error: TimeOut";
                        return false;
                    }
                    // On an incomplete frame, offset moves past the new bytes so the next Receive
                    // appends after them.
                    if (!request.TryParse(recbuf, 0, offset + req_size, out packlen))
                    {
                        offset += req_size;
                        continue;
                    }

                    break;
                }

                return true;
            }

            /// <summary>
            /// Any send failure is recorded in ErrMsg and returns false, which makes the polling
            /// loop exit and close the client.
            /// </summary>
            bool PushReponse(Pack_Proto reponse)
            {
                try
                {
                    socket.Send(reponse.ToBytes());
                }
                catch (Exception e)
                {
                    server.ErrMsg = e.Message;
                    return false;
                }
                return true;
            }

            #endregion

            /// <summary>
            /// The cancellation check runs only between requests. A Receive that is blocked returns
            /// only when the socket closes or the timeout expires.
            /// </summary>
            void OnPoll_client()
            {
                while (true)
                {
                    if (cts.IsCancellationRequested)
                    {
                        //关闭退出
                        break;
                    }

                    bool b;
                    Pack_Proto request;

                    #region 基础接收和发送

                    b = PullRequest(out request);
                    if (!b) break;
                    Pack_Proto resp;
                    ParsePacket(request, out resp);
                    b = PushReponse(resp);
                    if (!b) break;

                    #endregion


                }
                Close();
            }
            /// <summary>
            /// Reached both from Stop and from the end of OnPoll_client, so Closed can fire more
            /// than once for one client.
            /// </summary>
            public void Close()
            {
                cts.Cancel();
                socket.Close();
                Closed?.Invoke(this);
            }
            public event ClosedHandler Closed;

            /// <summary>
            /// Covers read coils (0x01), read holding registers (0x03), write single coil (0x05),
            /// write single register (0x06), write multiple coils (0x0F) and write multiple
            /// registers (0x10). Any other code gets exception code 0x01.
            /// </summary>
            void ParsePacket(Pack_Proto request, out Pack_Proto reponse)
            {
                switch (request.func)
                {
                    case 0x03:
                        Do_03(request, out reponse);
                        break;

                    case 0x01:
                        Do_01(request, out reponse);
                        break;

                    case 0x10:
                        Do_10(request, out reponse);
                        break;

                    case 0x06:
                        Do_06(request, out reponse);
                        break;

                    case 0x05:
                        Do_05(request, out reponse);
                        break;

                    case 0x0f:
                        Do_0f(request, out reponse);
                        break;

                    default:
                        Do_Exception(request, 0x01, out reponse);
                        break;
                }
            }

            /// <summary>
            /// The reply keeps the transaction and unit ids. func passes through MyBase.SIGNBIT
            /// with position 7, matching the Modbus convention that exception replies carry the
            /// function code with its top bit set. The payload is the single exception code byte.
            /// </summary>
            void Do_Exception(Pack_Proto request, byte e_code, out Pack_Proto reponse)
            {
                byte func = request.func;
                MyBase.SIGNBIT(ref func, 7);

                reponse = new Pack_Proto()
                {
                    tranid = request.tranid,
                    unitid = request.unitid,
                    func = func,
                    buf = new byte[] { e_code }
                };

            }

            /// <summary>
            /// Guards every handler against short or missing payloads before fixed offsets are
            /// read.
            /// </summary>
            bool HasLength(Pack_Proto request, int length)
            {
                return request.buf != null && request.buf.Length >= length;
            }

            /// <summary>
            /// Each handler here answers a short payload, or a count or value outside its accepted
            /// range, with exception 0x03.
            /// </summary>
            void Do_01(Pack_Proto request, out Pack_Proto reponse)
            {
                if (!HasLength(request, 4))
                {
                    Do_Exception(request, 0x03, out reponse);
                    return;
                }
                int offset = 0;
                ushort startaddress = ToUInt16_Big_endian(request.buf, offset);
                offset += 2;
                ushort count = ToUInt16_Big_endian(request.buf, offset);
                offset += 2;

                // A count of 1 to 2000 (0x7D0) coils is accepted.
                if (count < 0x0001 || count > 0x07D0)
                {
                    Do_Exception(request, 0x03, out reponse);
                }
                else
                {
                    bool[] ret = new bool[count];
                    server.GetValue(startaddress, ret);

                    List<byte> cbuf = new List<byte>();
                    // The first payload byte is the number of packed bytes. For example, count 10
                    // gives ceil(10/8) = 2.
                    cbuf.Add((byte)Math.Ceiling((double)count / 8.0));
                    // Coils are packed starting at the low bit. In the count-10 example, coils 0
                    // through 7 fill the first byte, and coils 8 and 9 go to positions 0 and 1 of
                    // a second byte, which is appended when use wraps to 0.
                    for (int i = 0, use = 0; i < count; i++)
                    {
                        if (use == 0) cbuf.Add(0);
                        if (ret[i])
                        {
                            cbuf[cbuf.Count - 1] = (byte)(cbuf[cbuf.Count - 1] | MyBase.BIT(i % 8));
                        }
                        use++;
                        if (use == 8)
                        {
                            use = 0;
                        }
                    }
                    reponse = new Pack_Proto()
                    {
                        tranid = request.tranid,
                        unitid = request.unitid,
                        func = request.func,
                        buf = cbuf.ToArray()
                    };
                }
            }
            void Do_03(Pack_Proto request, out Pack_Proto reponse)
            {
                if (!HasLength(request, 4))
                {
                    Do_Exception(request, 0x03, out reponse);
                    return;
                }
                int offset = 0;
                ushort startaddress = ToUInt16_Big_endian(request.buf, offset);
                offset += 2;
                ushort count = ToUInt16_Big_endian(request.buf, offset);
                offset += 2;

                // Register reads are limited to 1 to 125 (0x7D) values.
                if (count < 0x0001 || count > 0x007d)
                {
                    Do_Exception(request, 0x03, out reponse);
                }
                else
                {

                    ushort[] ret = new ushort[count];
                    server.GetValue(startaddress, ret);

                    List<byte> cbuf = new List<byte>();
                    // The byte count is two per register. For example, 3 registers give 6,
                    // followed by six big-endian bytes.
                    cbuf.Add((byte)(count * 2));
                    for (int i = 0; i < count; i++)
                    {
                        cbuf.AddRange(COMMON.GetBytes_Big_endian(ret[i]));
                    }
                    reponse = new Pack_Proto()
                    {
                        tranid = request.tranid,
                        unitid = request.unitid,
                        func = request.func,
                        buf = cbuf.ToArray()
                    };
                }
            }
            void Do_05(Pack_Proto request, out Pack_Proto reponse)
            {
                if (!HasLength(request, 4))
                {
                    Do_Exception(request, 0x03, out reponse);
                    return;
                }
                int offset = 0;
                ushort startaddress = ToUInt16_Big_endian(request.buf, offset);
                offset += 2;
                ushort count = ToUInt16_Big_endian(request.buf, offset);
                offset += 2;

                // Only 0xFF00 (on) and 0x0000 (off) are accepted as the coil value. Anything else
                // is answered with exception 0x03.
                if (count != 0xff00 && count != 0x0000)
                {
                    Do_Exception(request, 0x03, out reponse);
                }
                else
                {
                    bool[] ret = new bool[1];
                    if (count == 0xff00) ret[0] = true; else ret[0] = false;
                    server.SetValue(startaddress, ret);
                    // The reply is the same request object, so the write is confirmed by returning
                    // its address and value unchanged.
                    reponse = request;//echo the message
                }
            }
            /// <summary>
            /// No value range check applies here. Any 16-bit value is written to the one register
            /// at rgAdd.
            /// </summary>
            void Do_06(Pack_Proto request, out Pack_Proto reponse)
            {
                if (!HasLength(request, 4))
                {
                    Do_Exception(request, 0x03, out reponse);
                    return;
                }
                int offset = 0;
                ushort rgAdd = ToUInt16_Big_endian(request.buf, offset);
                offset += 2;
                ushort sdata = ToUInt16_Big_endian(request.buf, offset);
                offset += 2;
                ushort[] vals = new ushort[1];
                vals[0] =  sdata;
                server.SetValue(rgAdd, vals);
                reponse = request;//echo the message
            }
            void Do_0f(Pack_Proto request, out Pack_Proto reponse)
            {
                if (!HasLength(request, 4))
                {
                    Do_Exception(request, 0x03, out reponse);
                    return;
                }
                int offset = 0;
                ushort rgAdd = ToUInt16_Big_endian(request.buf, offset);
                offset += 2;
                ushort rgNumber = ToUInt16_Big_endian(request.buf, offset);
                offset += 2;

                // The needed length is 4 header bytes, 1 count byte and ceil(n/8) data bytes. For
                // example, 10 coils need 4 + 1 + 2 = 7 bytes. The coil count accepted here is 1 to
                // 125.
                if (rgNumber < 1 || rgNumber > 0x007d || !HasLength(request, offset + 1 + (rgNumber + 7) / 8))
                {
                    Do_Exception(request, 0x03, out reponse);
                }
                else
                {
                    byte bytecount = request.buf[offset];
                    offset++;


                    bool[] ret = new bool[rgNumber];
                    // Bits are read low bit first. After every 8 coils, offset moves to the next
                    // data byte, so coil 8 comes from bit 0 of the second byte.
                    for (int i = 0, use = 0; i < rgNumber; i++)
                    {
                        if (MyBase.CHECKBIT((uint)request.buf[offset], use)) ret[i] = true; else ret[i] = false;
                        use++;
                        if (use == 8)
                        {
                            use = 0;
                            offset++;
                        }
                    }

                    server.SetValue(rgAdd, ret);
                    // The success reply echoes only the start address and coil count, both
                    // big-endian.
                    List<byte> cbuf = new List<byte>();
                    cbuf.AddRange(COMMON.GetBytes_Big_endian(rgAdd));
                    cbuf.AddRange(COMMON.GetBytes_Big_endian(rgNumber));

                    reponse = new Pack_Proto()
                    {
                        tranid = request.tranid,
                        unitid = request.unitid,
                        func = request.func,
                        buf = cbuf.ToArray()
                    };
                }
            }
            void Do_10(Pack_Proto request, out Pack_Proto reponse)
            {
                if (!HasLength(request, 4))
                {
                    Do_Exception(request, 0x03, out reponse);
                    return;
                }
                int offset = 0;
                ushort rgAdd = ToUInt16_Big_endian(request.buf, offset);
                offset += 2;
                ushort rgNumber = ToUInt16_Big_endian(request.buf, offset);
                offset += 2;

                // The needed length is 4 header bytes, 1 count byte and two bytes per register.
                // For example, 2 registers need 4 + 1 + 4 = 9 bytes.
                if (rgNumber < 1 || rgNumber > 0x007d || !HasLength(request, offset + 1 + rgNumber * 2))
                {
                    Do_Exception(request, 0x03, out reponse);
                }
                else
                {
                    byte bytecount = request.buf[offset];
                    offset++;

                    ushort[] data = new ushort[rgNumber];
                    // Each register is decoded big-endian from the data that follows the count
                    // byte.
                    for (int i=0;i< rgNumber; i++)
                    {
                        data[i] = ToUInt16_Big_endian(request.buf, offset);
                        offset += 2;
                    }
                    server.SetValue(rgAdd, data);

                    List<byte> cbuf = new List<byte>();
                    cbuf.AddRange(COMMON.GetBytes_Big_endian(rgAdd));
                    cbuf.AddRange(COMMON.GetBytes_Big_endian(rgNumber));

                    reponse = new Pack_Proto()
                    {
                        tranid = request.tranid,
                        unitid = request.unitid,
                        func = request.func,
                        buf = cbuf.ToArray()
                    };
                }
            }
        }
        /// <summary>
        /// Raised by Client with the client itself as the argument.
        /// </summary>
        public delegate void ClosedHandler(object obj);

        void OnPoll_listen()
        {
            // Captures this run's token source. If Stop and Start run again, cts is replaced, and
            // the checks against my_cts keep this old listener from clearing IsRunning for the new
            // run.
            CancellationTokenSource my_cts = cts;
            try
            {
                listen_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                listen_socket.Bind(LocalEP);
                // The listen backlog is 5 pending connections. A bind or listen failure stores the
                // message and ends the run without accepting anything.
                listen_socket.Listen(5);
            }
            catch (Exception e)
            {
                ErrMsg = e.Message;
                listen_socket?.Close();
                lock (this)
                {
                    if (cts == my_cts) IsRunning = false;
                }
                return;
            }
            while (true)
            {
                if (my_cts.IsCancellationRequested)
                {
                    //关闭退出
                    break;
                }
                try
                {
                    // Accept blocks until a connection arrives. Stop's Close of the listening
                    // socket makes it throw, and the catch below ends the loop.
                    Socket socket = listen_socket.Accept();
                    Client client = new Client(socket, this);
                    // The client is subscribed and registered before it starts, so a Closed raised
                    // by its own task always finds it in the list.
                    client.Closed += Client_Closed;
                    lock (clients)
                    {
                        clients.Add(client);
                        ConnectedCnt = clients.Count();
                        // Start runs inside the clients lock, so the client's task cannot remove
                        // itself before the add and the count update complete.
                        client.Start();
                    }
                }
                catch (Exception)
                {
                    break;
                }
            }
            lock (this)
            {
                if (cts == my_cts) IsRunning = false;
            }
        }

        /// <summary>
        /// List.Remove returns false for a client that is already gone, so repeated Closed
        /// notifications from the same client are harmless.
        /// </summary>
        void Client_Closed(object obj)
        {
            lock (clients)
            {
                clients.Remove(obj as Client);
                ConnectedCnt = clients.Count();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
