/*
 * Tests for the ZALBETO feedback server, run against an in-process PlcMemory Modbus memory and, in
 * the first test, against a running Blowing360 gauge server. Server objects are built and called
 * inside TestPoll.Do, and asynchronous results are awaited with TestPoll.WaitFor. Config json is
 * written into a temporary directory, and the servers are then created with that directory as the
 * current one. The later tests check HeatBuf stability marking and the MyMath profile helpers
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using LANROTEC.Modbus;
using LANROTEC.ZALBETO.Common;
using LANROTEC.ZALBETO.IService;
using LANROTEC.ZALBETO.Server;
using LANROTEC.ZALBETO.Server.Model;
using PlcServer;
using Xunit;

namespace LANROTEC.Tests
{
    public class ZalbetoTests
    {
        /// <summary>
        /// The shipped plcgroup.json, its PLC moved to the stand-in's port.
        /// </summary>
        static PlcMemory Plc(string dir)
        {
            // The PLC memory listens on a free loopback port. The copied config's PLC address is
            // rewritten to plc.Server.LocalEP, so FeedbackHeat connects to this memory.
            var plc = new PlcMemory(new IPEndPoint(IPAddress.Loopback, TestPoll.FreePort()));
            string config = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plcgroup.json"));
            File.WriteAllText(Path.Combine(dir, "plcgroup.json"), config.Replace("127.0.0.1:5020", plc.Server.LocalEP.ToString()));
            return plc;
        }

        static float TempSV(PlcMemory plc, int channel)
        {
            // Each channel's setpoint is a float spread over two registers starting at 100 + 2 *
            // channel. For example, channel 5 reads registers 110 and 111.
            lock (plc)
                return (float)RegTypeConverter.ToObject(new[] { plc.Regs[100 + 2 * channel], plc.Regs[101 + 2 * channel] }, REG_TYPE.FLOAT, 1);
        }

        [Fact]
        public void ScansFromTheBlowingServerBecomeRowsAndThickBoltsBecomeHigherHeats()
        {
            int blowingPort = TestPoll.FreePort();
            int port = TestPoll.FreePort();
            //thicker film (lower AD) around 90 degrees: bolts 10 and 11 of 40, channel 5 of 20
            int[] ads = System.Linq.Enumerable.Range(0, 360).Select(i => i >= 81 && i < 99 ? 26000 : 30850).ToArray();
            // Builds the gauge directory with the 360-sample AD profile served on blowingPort.
            string dir = BlowingTests.GaugeDir(true, ads, blowingPort);
            File.WriteAllText(Path.Combine(dir, "blowingfix360.json"), "{\"ChannelCnt\":40,\"OrgBoltNo\":1}");
            // The gauge's LocalEP and ZALBETO's BlowingAddr are both set to blowingPort, so
            // ZALBETO reads scans from this gauge. OBJ_Port is ZALBETO's own port.
            File.WriteAllText(Path.Combine(dir, "system.json"), "{\"LocalEP\":\"127.0.0.1:" + blowingPort + "\",\"OBJ_Port\":" + port + ",\"BlowingAddr\":\"127.0.0.1:" + blowingPort + "\"}");
            var plc = Plc(dir);
            LANROTEC.Thick.Blowing360.Server.TDGage blowing = null;
            TDGage gage = null;
            TestPoll.Do(() =>
            {
                Environment.CurrentDirectory = Path.GetDirectoryName(dir);
                blowing = new LANROTEC.Thick.Blowing360.Server.TDGage("Gage1");
                new LANROTEC.Thick.Blowing360.Server.OBJProxy.OBJProxy(0, blowing);
                blowing.profile.Param.FilmPosH = 0;
                gage = new TDGage(".");
                new LANROTEC.ZALBETO.Server.OBJProxy.OBJProxy(0, gage);
            });
            // Waits up to 60 s for at least two stored history frames, then stops
            // blowing.gmRenZiJiaFix so that no further scans arrive while frame 0 is checked.
            TestPoll.WaitFor(() => gage.historyDb.LastId >= 2, 60000);
            TestPoll.Do(() => blowing.gmRenZiJiaFix.Stop());

            GetFrameReponse reponse = null;
            TestPoll.Do(() => gage.historyDb.GetFrame(0, (ctx, ret) => reponse = (GetFrameReponse)ret, null));
            // The gauge was set up with 40 bolts. Bolt 10 lies inside the thick band and bolt 20
            // outside it.
            Assert.Equal(40, reponse.thickHeat.Thicks.Length);
            Assert.True(reponse.thickHeat.Thicks[10] > reponse.thickHeat.Thicks[20]);

            var cell = gage.mfeedback.mHeatCell;
            TestPoll.WaitFor(() => gage.mfeedback.IsConnectedWithPLC);
            // Feeds the buffered thickness percents into the heat cell, computes the heats and
            // applies them. This only starts once the PLC connection is up.
            TestPoll.Do(() =>
            {
                cell.SetThickPercents(gage.mfeedback.mHeatBuf.ThickPercents);
                cell.Cal();
                cell.HeatApply();
            });
            // Channel 5 covers bolts 10 and 11, so it should get more heat than channel 10.
            Assert.True(cell.Heats[5] > cell.Heats[10]);
            // Passes only once the PLC registers hold exactly the applied heats.
            TestPoll.WaitFor(() => TempSV(plc, 5) == cell.Heats[5] && TempSV(plc, 10) == cell.Heats[10]);
        }

        [Fact]
        public void AppliedHeatsUndoRedoAndRecipes()
        {
            string dir = SQLiteTests.TempDir();
            var plc = Plc(dir);
            int undone = 0, redone = 0, loaded = 0;
            object names = null;
            //all on the poll thread, so the PLC's first read-back (3 s after start) cannot come between
            TestPoll.Do(() =>
            {
                Environment.CurrentDirectory = dir;
                var feedback = new FeedbackHeat();
                var cell = feedback.mHeatCell;
                // Applies 30 and then 40 on all 20 channels. Undo should return the preheats to
                // 30, and Redo to 40.
                cell.ModifyPreHeats(System.Linq.Enumerable.Repeat(30, 20).ToArray());
                cell.HeatApply();
                cell.ModifyPreHeats(System.Linq.Enumerable.Repeat(40, 20).ToArray());
                cell.HeatApply();
                feedback.Undo();
                undone = cell.PreHeats[0];
                feedback.Redo();
                redone = cell.PreHeats[0];

                // Saves the current preheats under a name, checks the name is listed, clears the
                // preheats and reloads them, so the 40 must come from the saved file.
                feedback.SaveHeats("PE-40");
                feedback.GetHeatsFileList((ctx, ret) => names = ret, null);
                cell.ClearPreHeats();
                feedback.LoadHeatsFile("PE-40");
                loaded = cell.PreHeats[19];
            });
            Assert.Equal(30, undone);
            Assert.Equal(40, redone);
            Assert.Contains("PE-40", (List<string>)names);
            Assert.Equal(40, loaded);
            Assert.Contains("PE-40", File.ReadAllText(Path.Combine(dir, "marks.json")));
        }

        static Lc_ThickHeat Frame(long id, double[] thicks)
        {
            // A stable frame carrying the given bolt thicknesses and 20 zero heats.
            return new Lc_ThickHeat { ID = id, Time = DateTime.Now, RCnt = 3, OrgBoltNo = 1, RAngle = 360, FilmLength = 20, FilmVelocity = 20, IsStable = true, Thicks = thicks, Heats = new int[20] };
        }

        [Fact]
        public void HeatBufMarksSteadyFramesStableAndAJumpUnstable()
        {
            string old = Environment.CurrentDirectory;
            Environment.CurrentDirectory = SQLiteTests.TempDir();
            try
            {
                var buf = new HeatBuf();
                // 40 bolts map onto 20 channels.
                buf.Init_boltCnt(40);
                buf.Init_channelCnt(20);
                // The steady profile only cycles between 25.0 and 25.4.
                double[] steady = System.Linq.Enumerable.Range(0, 40).Select(i => 25 + (i % 5) * 0.1).ToArray();
                buf.Add(Frame(0, steady));
                buf.Add(Frame(1, steady.ToArray()));
                Assert.True(buf.IsStable());

                double[] jump = steady.ToArray();
                // In the third frame, bolt 7 jumps from 25.2 to 30. This should make the buffer
                // unstable and clear that bolt's stable flag.
                jump[7] = 30;
                buf.Add(Frame(2, jump));
                Assert.True(buf.IsUnstable());
                Assert.False(buf.BoltIsStable[7]);
            }
            finally
            {
                Environment.CurrentDirectory = old;
            }
        }

        [Fact]
        public void BestMoveCanBeMinusOne()
        {
            // A sine with a period of 20 bolts. Comparing it with itself moved by one bolt gives a
            // perfect match at move -1, so negative moves must be searched.
            double[] data1 = System.Linq.Enumerable.Range(0, 40).Select(i => Math.Sin(i * Math.PI / 10)).ToArray();
            MyMath.CalBestMove(data1, MyMath.Move(data1, 1), 0.1, out int move, out double maxr);
            Assert.Equal(-1, move);
            Assert.Equal(1, maxr, 6);
        }

        [Fact]
        public void ProfileRunsKeepTheLastRunAndSpreadSkipsMissingSamples()
        {
            // Average 6: bolt 0 and bolts 3..5 are one run across the wrap, 4 of 6 bolts.
            int[] data = { 9, 1, 1, 9, 9, 9 };
            Assert.Equal(4 / 6.0, MyMath.BreakUp(data), 6);
            // The runs begin at bolt -3, which is the run wrapping from bolts 3..5 into bolt 0,
            // and at bolt 1.
            Assert.Equal(new[] { -3, 1 }, MyMath.Break(data).Select(r => r.Begin));
            // A flat profile has no bolt above the average, so the ratio is 0.
            Assert.Equal(0, MyMath.BreakUp(new[] { 5, 5, 5 }));
            // The NaN sample is skipped, leaving a spread of 4 - 1 = 3.
            Assert.Equal(3, MyMath.CalMaxMin(new[] { 1, double.NaN, 4 }));
        }
    }
}
