/*
 * Tests the shared components. These are the warning system with its SQLite-backed history buffer,
 * Buffer's id keeping after a removal, the PLC proxy that binds object properties to registers
 * from a JSON group file, the JSON key-value store, and the remote warning client. ErrorDb
 * supplies the error table for the history buffer, and Furnace is the notifying object the PLC
 * proxy binds to. Read and ReadReasons turn callback-style GetRecord calls into blocking results.
 * The networked tests build servers and clients through TestPoll.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using FObjBase;
using LANROTEC.Modbus;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Server.OBJProxy;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using LANROTEC.OBJComponents.Server;
using LANROTEC.OBJComponents.Server.Model;
using Newtonsoft.Json.Linq;
using PlcServer;
using SQLite;
using Xunit;

namespace LANROTEC.Tests
{
    /// <summary>
    /// Implements IErrorDBModel through its TbError table, which is handed to BufferError.Init.
    /// </summary>
    public class ErrorDb : SQLiteDbContext, IErrorDBModel
    {
        public DBTable<DB_Error> TbError { get; } = new DBTable<DB_Error>();
        public ErrorDb(string path) : base(path) { }
    }

    public class Furnace : INotifyPropertyChanged
    {
        float tempSV, tempPV;
        /// <summary>
        /// Each set raises PropertyChanged, even for the same value; the write test sets TempSV
        /// again on every retry.
        /// </summary>
        public float TempSV { get { return tempSV; } set { tempSV = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TempSV))); } }
        public float TempPV { get { return tempPV; } set { tempPV = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TempPV))); } }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class OBJComponentsTests
    {
        /// <summary>
        /// Asks for count records ending at id lastId, and waits up to about 5 s for the callback
        /// to fill reponse. For example, lastId 3 with count 4 covers ids 0–3.
        /// </summary>
        static IList<LanrotecData_WarningHistory> Read(IBuffer<LanrotecData_WarningHistory> buffer, int lastId, int count)
        {
            GetRecordReponse<LanrotecData_WarningHistory> reponse = null;
            buffer.GetRecord(lastId, count, (ctx, ret) => reponse = (GetRecordReponse<LanrotecData_WarningHistory>)ret, null);
            for (int i = 0; i < 250 && reponse == null; i++)
                Thread.Sleep(20);
            return reponse.Items;
        }

        [Fact]
        public void WarningRingsListsClearsAndKeepsHistory()
        {
            var db = new ErrorDb(Path.Combine(SQLiteTests.TempDir(), "history.sqlite3"));
            db.Init();
            var history = new BufferError();
            history.Init(db.TbError);
            var warning = new WarningSystem();
            warning.Init(history);

            // Two reasons are turned on: code 3 with an accessory text and code 4 without one.
            warning.Add(3, "温度高", ERR_STATE.ON, "检查加热");
            warning.Add(4, "断线", ERR_STATE.ON);
            Assert.True(warning.IsRinging);
            Assert.Equal(2, warning.ReasonList.Count);
            // Turning one reason off leaves the other ringing. Only when both are off does ringing
            // stop and ReasonList empty.
            warning.Add(4, "断线", ERR_STATE.OFF);
            Assert.True(warning.IsRinging);
            warning.Add(3, "温度高", ERR_STATE.OFF);
            Assert.False(warning.IsRinging);
            Assert.Equal(0, warning.ReasonList.Count);

            // The history keeps every on and off event, four rows, while ReasonList holds only the
            // active ones.
            Assert.Equal(4, history.Count);
            // The rows may reach the database later, so the read is retried until all four are
            // there.
            for (int i = 0; i < 250 && Read(history, 3, 4).Count < 4; i++)
                Thread.Sleep(20);
            var rows = Read(history, 3, 4);
            // Rows come back in the order of the Add calls: 3 on, 4 on, 4 off, 3 off.
            Assert.Equal(new[] { 3, 4, 4, 3 }, rows.Select(r => r.ErrCode));
            Assert.Equal("检查加热", rows[0].Accessory);
            Assert.Equal(ERR_STATE.OFF, rows[3].State);
            //a window reaching before the first row gives no row past the asked id
            Assert.Equal(new long[] { 0, 1 }, Read(history, 1, 5).Select(r => r.ID));
        }

        [Fact]
        public void BufferRemoveKeepsOlderIds()
        {
            var buffer = new Buffer<int>();
            buffer.AddRange(new[] { 10, 20, 30 });
            buffer.Remove(1);
            // After Remove(1) takes out the middle element, GetIndex still maps id 0 to 10 and the
            // newest id to 30.
            Assert.Equal(10, buffer.list[buffer.GetIndex(0)]);
            Assert.Equal(30, buffer.list[buffer.GetIndex(buffer.NewestID)]);
        }

        [Fact]
        public void PlcProxyMovesMappedPropertiesBothWays()
        {
            var plc = new PlcMemory(new IPEndPoint(IPAddress.Loopback, TestPoll.FreePort()));
            string config = Path.Combine(SQLiteTests.TempDir(), "plcgroup.json");
            // The group file lists one device at the PLC's endpoint and two float variables owned
            // by Fos, at addresses 100 and 102.
            File.WriteAllText(config, "{\"Devices\":[{\"EP\":\"" + plc.Server.LocalEP + "\"}],\"Variables\":[" +
                "{\"DeviceIndex\":0,\"Mode\":\"4\",\"Addr\":100,\"Type\":\"float\",\"Scale\":1,\"OwnerName\":\"Fos\",\"PropertyName\":\"TempSV\"}," +
                "{\"DeviceIndex\":0,\"Mode\":\"4\",\"Addr\":102,\"Type\":\"float\",\"Scale\":1,\"OwnerName\":\"Fos\",\"PropertyName\":\"TempPV\"}]}");
            var furnace = new Furnace();
            var proxy = new PLCProxySystem();
            TestPoll.Do(() =>
            {
                // The delegate resolves the owner name Fos to the furnace object.
                proxy.AddConfigFile(config, g => new Dictionary<string, INotifyPropertyChanged> { { "Fos", furnace } });
                proxy.Init();
                // Only TempPV is planned for polling. TempSV is exercised in the other direction,
                // from the object to the PLC.
                proxy.SetPlan("Fos", new[] { "TempPV" }, 0);
            });
            TestPoll.WaitFor(() => proxy.IsConnectedWithPLC);

            //a write queued while the connection is being set up is dropped, so it is repeated
            TestPoll.WaitFor(() =>
            {
                furnace.TempSV = 55.5f;
                // TempSV lives in registers 100 and 101 together.
                return (float)RegTypeConverter.ToObject(new[] { plc.Regs[100], plc.Regs[101] }, REG_TYPE.FLOAT, 1) == 55.5f;
            });

            lock (plc)
                Array.Copy((ushort[])RegTypeConverter.ToRegs(20.25f, REG_TYPE.FLOAT, 1), 0, plc.Regs, 102, 2);
            TestPoll.WaitFor(() => furnace.TempPV == 20.25f);
            // The mappers are stopped before the server.
            foreach (var mapper in proxy.PLCs)
                mapper.Stop();
            plc.Server.Stop();
        }

        [Fact]
        public void JsonDistSavesReloadsAndNotifies()
        {
            string old = Environment.CurrentDirectory;
            Environment.CurrentDirectory = SQLiteTests.TempDir();
            try
            {
                var dist = new JsonDist();
                string changed = null;
                dist.ValueChanged += (s, e) => changed = e.key;
                // SetValue raises ValueChanged with the key before returning, and dist.json exists
                // in the current directory afterwards.
                dist.SetValue("product", JObject.FromObject(new { Target = 25.5 }));
                Assert.Equal("product", changed);
                Assert.True(File.Exists("dist.json"));

                DistCell cell = null;
                // A fresh JsonDist must answer with the saved value, so the value survives a
                // reload.
                new JsonDist().GetValue("product", (ctx, ret) => cell = (DistCell)ret, null);
                Assert.Equal(25.5, (double)cell.Value["Target"]);
            }
            finally
            {
                Environment.CurrentDirectory = old;
            }
        }

        /// <summary>
        /// Requests up to 10 active reasons through the client and waits for the reply.
        /// </summary>
        static GetRecordReponse<LanrotecData_WarningHistory> ReadReasons(WarningServiceClient client)
        {
            GetRecordReponse<LanrotecData_WarningHistory> reasons = null;
            TestPoll.Do(() => client.ReasonList.GetRecord(10, (ctx, ret) => reasons = (GetRecordReponse<LanrotecData_WarningHistory>)ret, null));
            TestPoll.WaitFor(() => reasons != null);
            return reasons;
        }

        [Fact]
        public void WarningClientSeesRingingAndReadsTheActiveReasons()
        {
            int port = TestPoll.FreePort();
            var warning = new WarningSystem();
            warning.Init(new Buffer<LanrotecData_WarningHistory>());
            TestPoll.Do(() =>
            {
                // Object id 20100 is used by both the proxy and the client, which pairs them.
                new WarningSystem_OBJProxy(0, 20100, warning);
                FObjSys.Current.Start_Conn_Server(new IPEndPoint(IPAddress.Loopback, port));
                FObjServiceClientManager.Instance.ConnAddrs.Add(new ConnAddr { ConnName = "warning", Addr = $"127.0.0.1:{port}" });
            });
            var client = TestPoll.Get(() => new WarningServiceClient(20100, "warning"));
            TestPoll.WaitFor(() => client.IsConnected);
            //a reply means the server has taken the subscriptions sent before the call
            Assert.Null(ReadReasons(client).Items);

            TestPoll.Do(() => warning.Add(7, "风环断线", ERR_STATE.ON));
            // The client must see both the ringing flag and one active reason pushed from the
            // server.
            TestPoll.WaitFor(() => client.IsRinging && client.ReasonList.Count == 1);
            Assert.Equal("风环断线", ReadReasons(client).Items.Single().Description);

            // Silencing from the client must stop the ringing on the server, and the client must
            // then see it stopped.
            TestPoll.Do(() => client.Silence());
            TestPoll.WaitFor(() => !warning.IsRinging && !client.IsRinging);
        }
    }
}
