/*
 * Keeps a Modbus TCP client in a background polling loop. Start launches a task that retries
 * Connect once a second until it succeeds, then repeats a cycle: read every planned coil and
 * register block (at most once per UpdateInterval), send all queued writes, and sleep 30 ms.
 * SetNameData only queues a write, which the loop later sends with function 15 for coils and 16
 * otherwise. A failed read or write drops back to the connect loop and counts one error. Stop
 * cancels the token and closes the client, and the loop's finally clears IsRunning.
 */
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace LANROTEC.Modbus.WithThread
{
    /// <summary>
    /// Master 類別.
    /// <para>用來當作 Client 端與其他同能的 Modbus device交換資料</para>
    /// </summary>
    public class ModbusMapper_Client : ModbusMapper
    {
        /// <summary>
        /// 每隔多少 ms 更新一次// default=100.
        /// </summary>
        public int UpdateInterval = 100;

        /// <summary>
        /// 真正的 實際的更新週期 // 會略大於 UpdateInterval.
        /// </summary>
        public TimeSpan ActUpdateInterval { get; private set; }

        /// <summary>
        /// 設定 remote 端的 IP + Port.
        /// </summary>
        /// <param name="ep"></param>
        public ModbusMapper_Client(IPEndPoint ep)
        {
            Client = new ClientTCP(ep);
        }
        /// <summary>
        /// 顯示 對應到哪個 IP + Port.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Client.ToString();
        }

        /// <summary>
        /// 被呼叫後 便會啟動週期性更新.
        /// </summary>
        public void Start()
        {
            // Locking on this makes Start and Stop run one at a time.
            lock (this)
            {
                if (IsRunning)
                {
                    // If the loop is running and not cancelled, Start does nothing. If Stop was
                    // called but the worker has not yet ended, Start waits for it so that two
                    // loops never share Client. Wait throws AggregateException when the task was
                    // cancelled or faulted, so that exception is ignored.
                    if (!cts.IsCancellationRequested) return;
                    try { worker.Wait(); } catch (AggregateException) { }
                }
                IsRunning = true;
                cts = new CancellationTokenSource();
                worker = Task.Factory.StartNew(OnPoll_update, cts.Token);
            }
        }
        /// <summary>
        /// 被呼叫後 週期性更新會被停止.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                if (!IsRunning) return;
                // The worker notices the cancellation at its next check, and its finally block
                // closes the client again.
                cts.Cancel();
                Client.Close();
            }
        }
        private CancellationTokenSource cts;
        private Task worker;
        /// <summary>
        /// 是否啟動了週期性更新.
        /// </summary>
        public bool IsRunning { get; private set; } = false;
        
        /// <summary>
        /// 錯誤次數統計.
        /// </summary>
        public int ErrorCnt { get; private set; } = 0;

        public ClientTCP Client { get; set; }

        void OnPoll_update()
        {
            Stopwatch sw = new Stopwatch();
            Stopwatch sw2 = new Stopwatch();
            bool must_update = true;

            try
            {
                for (; ; ) // that keep binding with ip + port
                {

                    // tries to connect the server end
                    for (; ; )
                    {
                        if (cts.IsCancellationRequested) return;
                        bool isOK = Client.Connect();

                        // Checking again after Connect makes a Stop that arrives during a slow
                        // connect end the task instead of starting to poll.
                        if (cts.IsCancellationRequested) return;
                        if (isOK) break;
                        Thread.Sleep(1000);
                    }


                    // cleaning
                    foreach (var am in mAreaManager)
                        am.SetAllIsPlcValueChanged();

                    // Writes queued before the reconnect are discarded, not sent to the new
                    // connection.
                    lock (rws)
                    {
                        rws.Clear();
                    }

                    sw.Restart();
                    // Setting this makes the first read happen right after connecting instead of
                    // one interval later.
                    must_update = true;

                    for (; ; ) // process that I/O
                    {
                        if (cts.IsCancellationRequested) return;
                        if (sw.ElapsedMilliseconds >= UpdateInterval)
                            must_update = true;

                        if (must_update) // 有超過 UpdateInterval
                        {
                            must_update = false;
                            sw.Restart();

                            // ActUpdateInterval is the time between the starts of two reads. The
                            // first read only starts sw2, so the value is first set on the second
                            // read. Example: with UpdateInterval 100 and fast I/O, the checks fall
                            // at about 30, 60, 90 and 120 ms, so reads come about 120 ms apart.
                            if (!sw2.IsRunning)
                            {
                                sw2.Restart();
                            }
                            else
                            {
                                ActUpdateInterval = sw2.Elapsed;
                                sw2.Restart();
                            }

                            if (!UpdateReadData())
                            {
                                if (cts.IsCancellationRequested) return;
                                break;
                            }
                        }

                        // Writes are sent on every pass, about every 30 ms plus I/O time, not only
                        // on read passes.
                        if (!UpdateWriteData())
                        {
                            if (cts.IsCancellationRequested) return;
                            break;
                        }

                        Thread.Sleep(30);
                    }

                    // This counts one error for each dropped session, not one for each failed
                    // call.
                    ErrorCnt++;
                }
            }
            finally
            {
                Client.Close();
                IsRunning = false;
            }
        }
        /// <summary>
        /// First has every area manager rebuild its plan. Then each planned block is read with
        /// function 01 (coils) or 03 (registers) and stored through SetModbusData. The first failed
        /// read returns false, and the later blocks are left unread.
        /// </summary>
        bool UpdateReadData()
        {
            foreach (var am in mAreaManager)
            {
                am.MakePlanReal();
            }

            foreach (var am in mAreaManager)
            {
                foreach (var plan in am.plan)
                {
                    switch (plan.area)
                    {
                        case PLCAddressArea.Coil:
                            if (!Client.Do_01(plan.addr, plan.num, out IEnumerable<bool> coi_arr))
                                return false;

                            SetModbusData(PLCAddressArea.Coil, plan.addr, coi_arr);
                            break;
                        case PLCAddressArea.Register:
                            if (!Client.Do_03(plan.addr, plan.num, out IEnumerable<ushort> reg_arr))
                                return false;

                            SetModbusData(PLCAddressArea.Register, plan.addr, reg_arr);
                            break;
                    }
                }
            }

            return true;
        }

        class RegWrite
        {
            public DataToRegs dr;
            public object val;
            public RegWrite(DataToRegs dr, object val)
            {
                this.dr = dr;
                this.val = val;
            }
        }
        /// <summary>
        /// SetNameData adds entries on caller threads and the worker removes them, so every access
        /// is made under lock(rws).
        /// </summary>
        List<RegWrite> rws = new List<RegWrite>();

        /// <summary>
        /// 改變集合裡面的值.
        /// <para>不會馬上送出，而是會週期性更新而送出.</para>
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="val"></param>
        public override void SetNameData(DataToRegs dr, object val)
        {
            var rw = new RegWrite(dr, val);
            lock (rws)
            {
                rws.Add(rw);
            }
        }
        /// <summary>
        /// Entries are taken one at a time, oldest first. The lock is held only while removing an
        /// entry, so callers can keep adding during network I/O. An entry whose send fails has
        /// already been removed and is not retried.
        /// </summary>
        bool UpdateWriteData()
        {
            while (true)
            {
                RegWrite rw;
                lock (rws)
                {
                    if (rws.Count() == 0) break;
                    rw = rws.First();
                    rws.RemoveAt(0);
                }


                rw.dr.isPlcValueChanged = true;
                var obj = rw.dr.ToPLCObj(rw.val);
                switch (rw.dr.dataArea)
                {
                    case PLCAddressArea.Coil:
                        // A coil write sends the converted value as a one-element bool array. The
                        // default branch expects ToPLCObj to return a ushort[] of register words.
                        if (!Client.Do_0F((ushort)rw.dr.addr, new bool[] { (bool)obj }))
                            return false;
                        break;
                    default:
                        if (!Client.Do_10((ushort)rw.dr.addr, (ushort[])obj))
                            return false;
                        break;
                }
            }

            return true;
        }
    }
}
