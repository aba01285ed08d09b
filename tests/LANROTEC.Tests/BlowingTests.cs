/*
 * Checks the blown-film gauge from settings to stored frames. GaugeDir writes a gauge folder of
 * JSON settings into a fresh temporary directory. The swinging test builds the gauge and its proxy
 * on the poll thread, collects frames from the fix-mode data event, and reads the newest one back
 * through the bulk database client in StoredFrame. The other tests drive the end-stop detector
 * directly, round-trip product profiles through a JSON file, and check that a frame outside
 * tolerance makes the warning system ring.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using BriveNia;
using FObjBase;
using LANROTEC.OBJComponents.Server;
using LANROTEC.Thick.Blowing.Client;
using LANROTEC.Thick.Blowing.Common;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.Server;
using LANROTEC.Thick.Blowing.Server.Model;
using Newtonsoft.Json;
using Xunit;

namespace LANROTEC.Tests
{
    public class BlowingTests
    {
        /// <summary>
        /// A gauge folder whose board stand-in turns fast, with film that reaches the probe 3 s after the frame, more than a frame period.
        /// </summary>
        public static string GaugeDir(bool isRotate360, int[] ads, int port)
        {
            // The folder is named Gage1, the same name the swinging test passes to TDGage after
            // setting the current directory to this folder's parent.
            string dir = Path.Combine(SQLiteTests.TempDir(), "Gage1");
            Directory.CreateDirectory(dir);
            // FramePeriodSec 2 and FilmSpeed 60 are the values behind the detect test's accepted
            // ranges of 1.8–2.1 s for the period and 55–65 for the velocity. ADs is the table of
            // readings: the swinging test passes 360 entries split at 180, and the detect test
            // passes a single value.
            var param = new LanrotecAD7Param { IsRotate360 = isRotate360, FramePeriodSec = 2, FilmSpeed = 60, FilmLength = 3, ADs = ads };
            File.WriteAllText(Path.Combine(dir, "lanrotecad7.json"), JsonConvert.SerializeObject(param));
            // Only the detection file that matches isRotate360 is written. Its RAngle of 337
            // bounds the angle the detect test accepts.
            File.WriteAllText(Path.Combine(dir, isRotate360 ? "blowingdetect360.json" : "blowingdetect.json"), "{\"FilmLength\":3,\"RAngle\":337,\"RollPerimeter\":314,\"DefaultRPeriod\":\"00:00:02\",\"LimitSignTime\":\"00:00:00.1\"}");
            File.WriteAllText(Path.Combine(dir, "system.json"), "{\"LocalEP\":\"127.0.0.1:" + port + "\"}");
            return dir;
        }

        [Fact]
        public void SwingingGaugeStoresFramesThatFollowTheAD()
        {
            int port = TestPoll.FreePort();
            //0.88 on one half of the circle, 1.76 on the other
            int[] ads = System.Linq.Enumerable.Range(0, 360).Select(i => i < 180 ? 30850 : 19000).ToArray();
            string dir = GaugeDir(false, ads, port);
            var frames = new List<RenZiJiaDataEventArgs>();
            TDGage gage = null;
            TestPoll.Do(() =>
            {
                // The gauge is named by its folder, and the current directory is set to that
                // folder's parent before the gauge is built.
                Environment.CurrentDirectory = Path.GetDirectoryName(dir);
                gage = new TDGage("Gage1");
                // The proxy object is not kept; constructing it is all the test does with it.
                new LANROTEC.Thick.Blowing.Server.OBJProxy.OBJProxy(0, gage);
                gage.profile.Param.FilmPosH = 0;
                gage.gmRenZiJiaFix.DataEvent += (s, e) => frames.Add((RenZiJiaDataEventArgs)e);
            });
            // Waits for five frames with a 60 s limit; only the last frame is checked.
            TestPoll.WaitFor(() => frames.Count >= 5, 60000);
            TestPoll.Do(() => gage.gmRenZiJiaFix.Stop());

            var frame = frames.Last();
            // The checks read the thickness at a quarter and at three quarters of the bolt count,
            // which fall in the two halves of ADs. For example, with n = 80 they read indices 20
            // and 60.
            int n = gage.gmRenZiJiaFix.NBolts;
            Assert.Equal(0.88, frame.Thicks[n / 4], 2);
            Assert.Equal(1.76, frame.Thicks[n * 3 / 4], 2);

            // The stored copy must give the same 0.88 as the live frame.
            Assert.Equal(0.88, StoredFrame(port).Thicks[n / 4], 2);
        }

        /// <summary>
        /// The newest frame, read back from the server at port by the BulkDb client.
        /// </summary>
        public static Lc_ScanData StoredFrame(int port)
        {
            // The connection name includes the port, so calls with different ports register
            // separate addresses in the shared manager.
            FObjServiceClientManager.Instance.ConnAddrs.Add(new ConnAddr { ConnName = "blowing" + port, Addr = $"127.0.0.1:{port}" });
            var bulk = TestPoll.Get(() => new BulkDbServiceClient(30012, "blowing" + port));
            // Waits until the client is connected and reports a last scan id of at least 1 before
            // it asks for that frame.
            TestPoll.WaitFor(() => bulk.IsConnected && bulk.LastScanDataId >= 1);
            Pack_GetFrameReponse stored = null;
            // The reply arrives on a callback, so stored is polled rather than returned.
            TestPoll.Do(() => bulk.GetFrame(new Pack_GetFrameRequest { Id = bulk.LastScanDataId, Mix = 1 }, (ctx, ret) => stored = (Pack_GetFrameReponse)ret, null));
            TestPoll.WaitFor(() => stored != null);
            return stored.scanData;
        }

        [Fact]
        public void DetectGivesAngleDirectionPeriodAndVelocityFromEndStops()
        {
            string dir = GaugeDir(false, new[] { 30000 }, 0);
            string old = Environment.CurrentDirectory;
            // The board and detector load while the current directory is dir, where GaugeDir wrote
            // their JSON. The finally block restores the directory even if a load throws.
            Environment.CurrentDirectory = dir;
            var detect = new BlowingDetect();
            try
            {
                TestPoll.Do(() =>
                {
                    var board = new LanrotecAD7();
                    board.Load();
                    // The detector is bound to the board and loaded before the board connects.
                    detect.Init(board);
                    detect.Load();
                    board.Connect();
                });
            }
            finally
            {
                Environment.CurrentDirectory = old;
            }
            var directions = new HashSet<Misc.DIRECTION>();
            // Direction is sampled on every poll. After four rotations, the second wait keeps
            // sampling until both directions have been seen.
            TestPoll.WaitFor(() => { directions.Add(detect.Direction); return detect.RotationCnt >= 4; }, 30000);
            TestPoll.WaitFor(() => { directions.Add(detect.Direction); return directions.Count == 2; }, 10000);
            Assert.InRange(detect.RenZiJiaPeriod.TotalSeconds, 1.8, 2.1);
            Assert.InRange(detect.FilmVelocity, 55, 65);
            // The angle must stay within ±RAngle/2, with one unit of slack on each side.
            Assert.InRange(detect.Angle, -detect.RAngle / 2 - 1, detect.RAngle / 2 + 1);
        }

        [Fact]
        public void ProfileSavesListsReadsAndDeletesProducts()
        {
            string path = Path.Combine(SQLiteTests.TempDir(), "profile.json");
            // Applying a product both saves it into the list and makes it the current param. After
            // the two applies, the reloaded file has PE-50 as current and lists both names.
            var profile = new BlowingFixProfile(path);
            profile.Apply(new BlowingFixProfileParam { PName = "PE-30", Target = 30, TolerancePercent = 0.1 });
            profile.Apply(new BlowingFixProfileParam { PName = "PE-50", Target = 50 });

            var reloaded = new BlowingFixProfile(path);
            Assert.Equal("PE-50", reloaded.Param.PName);
            object list = null;
            // GetList and Read answer through callbacks that have already run when the asserts
            // right after them execute.
            reloaded.GetList((ctx, ret) => list = ret, null);
            Assert.Equal(new[] { "PE-30", "PE-50" }, ((IEnumerable<string>)list).ToArray());
            object read = null;
            reloaded.Read("PE-30", (ctx, ret) => read = ret, null);
            Assert.Equal(30, ((BlowingFixProfileParam)read).Target);

            // The deletion persists: a fresh profile on the same path answers null for PE-30.
            reloaded.Del("PE-30");
            new BlowingFixProfile(path).Read("PE-30", (ctx, ret) => read = ret, null);
            Assert.Null(read);
        }

        [Fact]
        public void ScanWarningRingsForAFrameOutsideTolerance()
        {
            string old = Environment.CurrentDirectory;
            // Each run uses a fresh temporary directory as the current directory, and the finally
            // block restores the old one.
            Environment.CurrentDirectory = SQLiteTests.TempDir();
            try
            {
                var dbModel = new DbModel();
                dbModel.Init();
                var historyDb = new HistoryDb();
                historyDb.Init(dbModel, new LocalDb());
                var warning = new WarningSystem();
                warning.Init(historyDb.ErrorBuffer);
                // The product has target 1.0 and 5% tolerance, a band of 0.95–1.05. The first
                // frame stays within 0.99–1.01, so it does not ring. The second frame has three
                // points outside the band (1.2, 1.3, 1.2), which meets AlarmCnt_Tolerance = 3.
                var scanWarning = new ScanWarning { Enable = true, IsAutoTarget = false, AlarmCnt_Tolerance = 3 };
                scanWarning.Init(warning, historyDb);
                historyDb.AddProfile(new Db_Profile { PName = "PE", Target = 1.0, TolerancePercent = 0.05 });

                historyDb.AddScanData(new Lc_ScanData { Time = DateTime.Now, Thicks = new[] { 1.0, 1.01, 0.99, 1.0 } });
                Assert.False(warning.IsRinging);
                historyDb.AddScanData(new Lc_ScanData { Time = DateTime.Now, Thicks = new[] { 1.0, 1.2, 1.3, 1.2, 1.0 } });
                Assert.True(warning.IsRinging);
                // ReasonList is cast to Buffer to reach its list. When the list is empty, -1 is
                // compared instead, so the assert fails rather than throwing.
                Assert.Equal(ERRNOs.SCAN_ERRNO_OVERTOL.Code, warning.ReasonList.Count > 0 ? ((Buffer<LANROTEC.OBJComponents.Common.LanrotecData_WarningHistory>)warning.ReasonList).list[0].ErrCode : -1);
            }
            finally
            {
                Environment.CurrentDirectory = old;
            }
        }
    }
}
