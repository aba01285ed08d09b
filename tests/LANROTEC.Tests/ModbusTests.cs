/*
 * Tests the Modbus mapper against an in-memory PLC, and the time-grid helper. The mapper test maps
 * a float register pair, a scaled 16-bit register and a coil to properties of the test class, then
 * plans and starts polling. It checks client-side writes, reads of values changed in PLC memory,
 * the absence of repeat change reports, and stop/start. The time-grid test feeds timed positions,
 * samples and status words, then checks the grid, a lagged grid and the reported status ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using BriveNia;
using LANROTEC.Modbus;
using LANROTEC.Modbus.WithThread;
using Misc;
using PlcServer;
using Xunit;

namespace LANROTEC.Tests
{
    public class ModbusTests
    {
        /// <summary>
        /// These properties are the mapping targets, passed by name through nameof.
        /// </summary>
        public float Temp { get; set; }
        public float Speed { get; set; }
        public bool Run { get; set; }

        static void WaitFor(Func<bool> condition)
        {
            // Polls up to 500 times at 20 ms, about 10 s. It then asserts once more, so a timeout
            // fails the test instead of passing through.
            for (int i = 0; i < 500 && !condition(); i++)
                Thread.Sleep(20);
            Assert.True(condition());
        }

        [Fact]
        public void MapperWritesAndReadsRegistersAndCoils()
        {
            var plc = new PlcMemory(new IPEndPoint(IPAddress.Loopback, TestPoll.FreePort()));
            var mapper = new ModbusMapper_Client(plc.Server.LocalEP);
            var drs = new[]
            {
                mapper.MapDataToRegs(PLCAddressArea.Register, 10, REG_TYPE.FLOAT, 1, this, nameof(Temp)),
                mapper.MapDataToRegs(PLCAddressArea.Register, 20, REG_TYPE.INT16, 0.1, this, nameof(Speed)),
                mapper.MapDataToRegs(PLCAddressArea.Coil, 3, REG_TYPE.BOOL, 1, this, nameof(Run)),
            };
            // The order used here is Build, then PlanAdd for each mapping, then PlanMake, and only
            // then Start.
            mapper.Build();
            foreach (var dr in drs)
                mapper.PlanAdd(this, dr);
            mapper.PlanMake();
            var changes = new List<string>();
            // changes is locked on both sides because the handler and the test may run on
            // different threads.
            mapper.NameDataChanged += (s, dr) => { lock (changes) changes.Add(dr.propertyName); };
            mapper.Start();
            WaitFor(() => mapper.Client.IsConnected);

            //a write queued while the connection is being set up is dropped, so it is repeated
            WaitFor(() =>
            {
                mapper.SetNameData(this, nameof(Temp), 12.5f);
                // The float lives in registers 10 and 11 together.
                return (float)RegTypeConverter.ToObject(new[] { plc.Regs[10], plc.Regs[11] }, REG_TYPE.FLOAT, 1) == 12.5f;
            });

            lock (plc)
            {
                // -123 is stored as an unsigned word. With the scale of 0.1, Speed must read
                // -12.3.
                plc.Regs[20] = unchecked((ushort)-123);
                plc.Coils[3] = true;
            }
            // Equals compares the boxed values, so the types must match: float for Speed and bool
            // for Run.
            WaitFor(() => Equals(drs[1].value, -12.3f) && Equals(drs[2].value, true));

            //a coil that stays the same reports no more changes
            int runChanges;
            // Counts the Run changes so far, waits half a second, then expects the count to be
            // unchanged.
            lock (changes)
                runChanges = changes.Count(n => n == nameof(Run));
            Thread.Sleep(500);
            lock (changes)
                Assert.Equal(runChanges, changes.Count(n => n == nameof(Run)));

            //started again straight after a stop, it polls again; once stopped the server counts no client
            mapper.Stop();
            mapper.Start();
            WaitFor(() => mapper.IsRunning && mapper.Client.IsConnected);
            mapper.Stop();
            // ConnectedCnt reaching 0 shows that the stop closed the client's connection.
            WaitFor(() => plc.Server.ConnectedCnt == 0);
            plc.Server.Stop();
        }
    }

    public class TimeGridAdvTests
    {
        [Fact]
        public void TimedSamplesBecomeGridsAndInputRanges()
        {
            var helper = new TimeGridAdvHelper();
            var t0 = new DateTime(2026, 1, 1);
            // Position 0 at t0 and 1000 at 100 ms. The assert expects unit 50 at position 500,
            // halfway between them.
            helper.AddPos(0, t0);
            helper.AddPos(1000, t0.AddMilliseconds(100));
            // 100 samples from t0: the first 50 read 100 and the rest read 200. The asserts expect
            // these to fill one unit each in the 0–99 ms window.
            helper.AddAD(System.Linq.Enumerable.Range(0, 100).Select(i => i < 50 ? 100 : 200).ToArray(), t0, 1);

            var units = helper.GetTimeGridAdv(t0, t0.AddMilliseconds(99));
            Assert.Equal(100, units.Count);
            Assert.Equal(500, units[50].pos);
            // Ten cells; the five below position 500 read 100 and the rest read 200.
            Assert.Equal(new[] { 100, 100, 100, 100, 100, 200, 200, 200, 200, 200 }, helper.ToGrid(units, 100, 10));
            // With the extra argument 10, the switch moves one cell later: cell 5 still reads 100
            // and cell 6 reads 200.
            var lagged = helper.ToGrid(units, 100, 10, 10);
            Assert.Equal(100, lagged[5]);
            Assert.Equal(200, lagged[6]);

            // The low bit of the status word drops at position 300 and returns at 700. The event
            // reports where it is 0 in data_0 (300–699) and where it is 1 in data_1 (0–299 and
            // 700–999), with inclusive ends.
            helper.AddIStatus(0xFFFF, 0, t0);
            helper.AddIStatus(0xFFFE, 300, t0.AddMilliseconds(30));
            helper.AddIStatus(0xFFFF, 700, t0.AddMilliseconds(70));
            GridIStatusEventArgs got = null;
            helper.GridIStatusEventAdd(0, (s, e) => got = e);
            helper.NotifyGridIStatusEvent(DIRECTION.POSITIVE, 0, 1000, 7, t0.AddMilliseconds(100), this);
            Assert.Equal(7, got.marker);
            Assert.Equal(new[] { new Range { Begin = 300, End = 699 } }, got.data_0);
            Assert.Equal(2, got.data_1.Count);
            Assert.Equal(new Range { Begin = 0, End = 299 }, got.data_1[0]);
            Assert.Equal(new Range { Begin = 700, End = 999 }, got.data_1[1]);
        }
    }
}
