/*
 * Two xUnit tests of the 360-degree blowing gauge. The first builds a TDGage and its OBJProxy over
 * a prepared folder with a 20-degree thick band and 36 channels. It waits for at least four frames
 * from gmRenZiJiaFix, then checks per-bolt thickness, the stored frame and the alarm lamp bit. The
 * second raises synthetic limit-switch edges on a LanrotecAD7 and checks what BlowingDetect360
 * derives from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using BriveNia;
using FObjBase;
using LANROTEC.Thick.Blowing.Client;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing360.Server;
using Misc;
using Xunit;

namespace LANROTEC.Tests
{
    public class Blowing360Tests
    {
        [Fact]
        public void RotatingGaugeStoresFramesWithThePeakOnItsBolt()
        {
            int port = TestPoll.FreePort();
            //thicker film (lower AD) from 85 to 105 degrees
            int[] ads = System.Linq.Enumerable.Range(0, 360).Select(i => i >= 85 && i < 105 ? 19000 : 30850).ToArray();
            string dir = BlowingTests.GaugeDir(true, ads, port);
            File.WriteAllText(Path.Combine(dir, "blowingfix360.json"), "{\"ChannelCnt\":36,\"OrgBoltNo\":5}");
            var frames = new List<RenZiJiaDataEventArgs>();
            TDGage gage = null;
            TestPoll.Do(() =>
            {
                Environment.CurrentDirectory = Path.GetDirectoryName(dir);
                gage = new TDGage("Gage1");
                new LANROTEC.Thick.Blowing360.Server.OBJProxy.OBJProxy(0, gage);
                gage.profile.Param.FilmPosH = 0;
                gage.gmRenZiJiaFix.DataEvent += (s, e) => frames.Add((RenZiJiaDataEventArgs)e);
            });
            TestPoll.WaitFor(() => frames.Count >= 4, 60000);
            TestPoll.Do(() => gage.gmRenZiJiaFix.Stop());

            //angle 90..100 is bolt 9 counted from 0; with OrgBoltNo 5 it is bolt number 9 + 5, index 13
            var frame = frames.Last();
            Assert.Equal(1.76, frame.Thicks[13], 2);
            // Indices 9 and 20 are bolts 4 and 15, at angles 40..50 and 150..160, which lie wholly
            // outside the thick band; indices 12 and 14 would straddle the band edges at 85 and
            // 105.
            Assert.Equal(0.88, frame.Thicks[9], 2);
            Assert.Equal(0.88, frame.Thicks[20], 2);

            Assert.Equal(1.76, BlowingTests.StoredFrame(port).Thicks[13], 2);

            //the board grants no licence, so the alarm rings and the lamp output (bit 3) is driven low
            Assert.True(TestPoll.Get(() => gage.warning.IsRinging));
            Assert.False(MyBase.CHECKBIT(gage.lanrotecAd.OStatus, 3));
            TestPoll.Do(() => gage.warning.Silence());
            Assert.True(MyBase.CHECKBIT(gage.lanrotecAd.OStatus, 3));
        }

        [Fact]
        public void DetectGivesAngleRotationAndPeriodFromLimitEdges()
        {
            var board = new LanrotecAD7();
            var detect = new BlowingDetect360();
            detect.Init(board);
            detect.FilmLength = 0.5;
            // Takes the private event's backing delegate so edges can be raised without hardware;
            // it is read after Init, so it carries the handlers subscribed by then.
            var raise = (IStatusChangedEventHandler)typeof(LanrotecAD7).GetField("IStatusChangedEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(board);
            // Inputs start open and closing an input clears its bit: closing bit 10 from 0xFFFF
            // gives 0xFBFF and IChanged 0x0400.
            ushort status = 0xFFFF;
            Action<DateTime, int, bool> edge = (t, bit, close) =>
            {
                ushort old = status;
                status = close ? (ushort)(status & ~MyBase.BIT(bit)) : (ushort)(status | MyBase.BIT(bit));
                raise(board, new IStatusChangedEventArgs { Time = t, IChanged = (ushort)(old ^ status), IStatus = status });
            };
            var t0 = DateTime.Now.AddSeconds(-10);
            // Bit 10 pulses every 100 ms for 4 s, while bit 8 pulses only at t0+0.5 s and t0+2.5
            // s, giving two limit pulses 2 s apart.
            for (int i = 0; i < 40; i++)
            {
                var t = t0.AddMilliseconds(100 * i);
                edge(t, 10, true);
                edge(t.AddMilliseconds(20), 10, false);
                if (i == 5 || i == 25)
                {
                    edge(t.AddMilliseconds(10), 8, true);
                    edge(t.AddMilliseconds(30), 8, false);
                }
            }
            Assert.Equal(2, detect.RotationCnt);
            Assert.Equal(TimeSpan.FromSeconds(2), detect.RenZiJiaPeriod);
            Assert.Equal(DIRECTION.RIGHT, detect.Direction);
            //0.5 m of film at 3.14 m/s passed the frame 0.16 s before: 0.84 s after the first limit edge
            Assert.Equal(0, detect.GetFilmInfo(out BlowingDetect360.FilmInfo info, t0.AddMilliseconds(1510), 1000, 0));
            // 0.84 s of a 2 s period is 0.42 of a turn, or 151.2 degrees, accepted within
            // 148.2..154.2.
            Assert.InRange(info.angle1, 360 * 0.84 / 2 - 3, 360 * 0.84 / 2 + 3);
            Assert.Equal(1, info.rotationCnt);

            //a second limit edge at the time of the previous one
            edge(t0.AddMilliseconds(2510), 9, true);
            // Record.Exception gives null when nothing is thrown; the bit-9 close falls at t0+2510
            // ms, the same time as the bit-8 close, and only the absence of an exception is
            // checked.
            Assert.Null(Record.Exception(() => detect.GetFilmInfo(out info, t0.AddMilliseconds(3500), 1000, 0)));
        }
    }
}
