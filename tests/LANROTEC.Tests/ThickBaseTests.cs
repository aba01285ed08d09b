/*
 * Tests the thickness base components. These are the AD-to-value curve with its default points,
 * its revision from exchanged points and its file round trip, and init settings saved to JSON.
 * They also cover fix mode turning board samples into a time grid of thicknesses, the curve proxy
 * pushing a change to a client, outlier rejection and film edge search.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using BriveNia;
using FObjBase;
using LANROTEC.Thick.Base.Client;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.Server;
using LANROTEC.Thick.Base.Server.OBJProxy;
using Misc;
using Xunit;

namespace LANROTEC.Tests
{
    public class ThickBaseTests
    {
        [Fact]
        public void CurveConvertsAndRevisesFromExchangedPoints()
        {
            var curve = new CurveCollection();
            // The default curve maps 30850 to 88, and 25000 must land between 89 and 175.
            Assert.Equal(88, curve.AD2Value(30850, AD2ValueFlag.Normal));
            int between = curve.AD2Value(25000, AD2ValueFlag.Normal);
            Assert.InRange(between, 89, 175);

            //the probe now reads 19000 where it read 20000: the same film gives the same thickness
            curve.ModifyExChange(new List<CurveCollection.ExChange> { new CurveCollection.ExChange { OrgAD = 20000, CurrAD = 19000 } });
            Assert.True(curve.ReviseCurve());
            Assert.Equal((int)(30850 * 0.95), curve.Curves[1].RevisedAD);
            Assert.Equal(88, curve.AD2Value((int)(30850 * 0.95), AD2ValueFlag.Normal));
        }

        [Fact]
        public void InitParamAndCurveSaveAndReload()
        {
            string dir = SQLiteTests.TempDir();
            var initParam = new InitParam(Path.Combine(dir, "initparam.json"));
            initParam.DBKeepMonth = 7;
            initParam.Apply();
            Assert.Equal(7, new InitParam(Path.Combine(dir, "initparam.json")).DBKeepMonth);

            string curvePath = Path.Combine(dir, "curve.xml");
            var curve = new CurveCollection(curvePath);
            curve.Flag = CurveType.Line;
            // Two points, AD 40000 for 0 and 20000 for 100, with Line type; 30000 sits halfway and
            // gives 50.
            curve.Curves = new List<CurveCell> { new CurveCell { AD = 40000, Value = 0 }, new CurveCell { AD = 20000, Value = 100 } };
            curve.Apply();
            var reloaded = new CurveCollection(curvePath);
            Assert.Equal(CurveType.Line, reloaded.Flag);
            Assert.Equal(new[] { 40000, 20000 }, reloaded.Curves.Select(c => c.AD));
            Assert.Equal(50, reloaded.AD2Value(30000, AD2ValueFlag.Normal));
        }

        [Fact]
        public void FixModeTurnsTimeGridIntoThicknesses()
        {
            string old = Environment.CurrentDirectory;
            Environment.CurrentDirectory = SQLiteTests.TempDir();
            try
            {
                var curve = new CurveCollection();
                var dynArea = new DynArea();
                // The board and fix objects are built on the poll thread through Get.
                var board = TestPoll.Get(() => new LanrotecAD7());
                var fix = TestPoll.Get(() => new GM_Fix(board));
                FixEventArgs got = null;
                TestPoll.Do(() =>
                {
                    // The converter is the default curve, which gives 88 for 30850. The grid
                    // thicknesses from a constant 30850 are then expected to be 0.88 each.
                    fix.Init(dynArea, ad => curve.AD2Value(ad, AD2ValueFlag.Normal));
                    fix.IsIgnoreDataWhenIdle = false;
                    fix.RegistTimeGridEvent((s, e) => got = e);
                    board.Param.ADs = new[] { 30850 };
                    board.Connect();
                });
                TestPoll.WaitFor(() => got != null);
                Assert.All(got.ADs, ad => Assert.Equal(30850, ad));
                Assert.All(got.thicks, t => Assert.Equal(0.88, t, 3));
                Assert.Equal(30850, dynArea.AD);
                // The grid's ts must equal the board's SampleMs.
                Assert.Equal(TimeSpan.FromMilliseconds(board.Param.SampleMs), got.ts);
            }
            finally
            {
                Environment.CurrentDirectory = old;
            }
        }

        [Fact]
        public void CurveProxyCarriesServerChangeToClient()
        {
            int port = TestPoll.FreePort();
            var curve = new CurveCollection();
            TestPoll.Do(() =>
            {
                // Id 30003 is used by both the proxy and the client; the client first sees the
                // nine default curve points.
                new Curve_OBJProxy(0, 30003, curve);
                FObjSys.Current.Start_Conn_Server(new IPEndPoint(IPAddress.Loopback, port));
                FObjServiceClientManager.Instance.ConnAddrs.Add(new ConnAddr { ConnName = "curve", Addr = $"127.0.0.1:{port}" });
            });
            var client = TestPoll.Get(() => new CurveServiceClient(30003, "curve"));
            TestPoll.WaitFor(() => client.Curves != null && client.Curves.Count == 9);

            // The server's Curves list is replaced as a whole, and the client must pick up both
            // the new count and the new points.
            TestPoll.Do(() => curve.Curves = new List<CurveCell> { new CurveCell { AD = 40000, Value = 0 }, new CurveCell { AD = 20000, Value = 100 } });
            TestPoll.WaitFor(() => client.Curves.Count == 2 && client.Curves[1].AD == 20000);
        }

        [Fact]
        public void RejectDropsTheOutlierAndItsSurroundings()
        {
            var reject = new Reject();
            // Every point reads 6000 except index 100, which reads 1000. The filter must mark that
            // point invalid while index 300, far from it, keeps 6000.
            int[] frame = System.Linq.Enumerable.Repeat(6000, reject.RejectDatas.Length).ToArray();
            frame[100] = 1000;
            reject.DoFrameFilter(6000, 0, frame);
            Assert.False(reject.RejectDatas[100].ISVALIDATA());
            Assert.Equal(6000, reject.RejectDatas[300]);
        }

        [Fact]
        public void BorderSearchFindsFilmEdges()
        {
            // The grid reads 30000 in cells 50–149 and 50000 elsewhere. The asserts expect the
            // edges near positions 500 and 1500, ten positions per cell, with a width near 1000.
            var search = new BorderSearchPlastic { TempAD = 50000, TempRange = 5000, N = 3, SensorWidth = 20, N2 = 20 };
            search.Valid = new Range { Begin = 0, End = 1990 };
            int[] grid = System.Linq.Enumerable.Range(0, 200).Select(i => i >= 50 && i < 150 ? 30000 : 50000).ToArray();
            Assert.True(search.FindFilm(DIRECTION.FORW, 10, 0, grid));
            Assert.InRange(search.Border.Begin, 480, 520);
            Assert.InRange(search.Border.End, 1470, 1510);
            Assert.InRange(search.Width, 950, 1030);
        }
    }
}
