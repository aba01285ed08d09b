/*
 * Turns the fixed probe's AD samples into per-bolt thickness profiles of blown film. Each
 * time-grid event converts its AD values to thickness, keeps them for GetADList and queues them.
 * Place then asks the subclass where each sample lies on the film circumference and sums the
 * samples into one frame per rotation count. A frame is finished once film of the next rotation
 * has reached the probe, and the newest open frame is shown as the temp frame. Finish raises
 * DataEvent and stores the frame in the history database. Subclasses supply angle detection,
 * settings storage and Apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriveNia;
using FObjBase;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.Server;
using LANROTEC.Thick.Blowing.Common;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.Server.Model;
using Misc;

namespace LANROTEC.Thick.Blowing.Server
{
    /// <summary>
    /// 吹膜定点测厚: 探头的每个 AD 转为厚度, 由人字架角度检测放到膜的圆周上;
    /// 人字架转过一次的膜都经过探头后, 得到一幅 NBolts 个螺栓的厚度
    /// </summary>
    public abstract class GM_BlowingFixBase : GM_Base, IBlowingFixService
    {
        #region IBlowingService
        /// <summary>
        /// 探棒个数
        /// </summary>
        public int ChannelCnt { get; set; } = 88;
        /// <summary>
        /// 1个探头几根bolt
        /// </summary>
        public int BPC { get; set; } = 1;
        /// <summary>
        /// Total bolts around the die, for example 88 channels × 1 bolt per channel = 88. Each
        /// frame's arrays take this size when the frame is created.
        /// </summary>
        public int NBolts { get { return ChannelCnt * BPC; } }
        /// <summary>
        /// 那一根bolt为0点参考
        /// </summary>
        public int OrgBoltNo { get; set; } = 1;
        public bool IsUsedMap { get; set; }
        /// <summary>
        /// Used by BoltIndex only while IsUsedMap is set. The empty default renumbers no bolt.
        /// </summary>
        public BoltMapCell[] Map { get; set; } = new BoltMapCell[0];
        public bool IsProbeRight { get; set; } = true;
        public BlowingType BType { get { return BlowingType.Fix; } }

        public event EventHandler DataEvent;
        #endregion

        /// <summary>
        /// 膜上一点的位置
        /// </summary>
        protected class Placement
        {
            public double angle;
            public DIRECTION direction;
            public double filmVelocity;
            public int rotationCnt;
            public bool inCV;
        }

        /// <summary>
        /// Collects one rotation: Sum and Cnt are per-bolt totals, Time is the first placed sample,
        /// and EndTime and FilmVelocity follow the latest one.
        /// </summary>
        class FrameBuilder
        {
            public int RCnt;
            public DateTime Time;
            public DateTime EndTime;
            public bool IsBackw;
            public double FilmVelocity;
            public double[] Sum;
            public int[] Cnt;

            public double[] Thicks()
            {
                // Mean per bolt, for example Sum 150 over Cnt 3 gives 50. A bolt that got no
                // sample is NaN, not 0.
                return Sum.Select((s, i) => Cnt[i] == 0 ? double.NaN : s / Cnt[i]).ToArray();
            }
        }

        AD2ThkHandler ad2thk;
        protected DynArea dynArea;
        BlowingFixProfileParam param;
        HistoryDb historyDb;
        BulkDb bulkDb;

        /// <summary>
        /// GetADList 的数据, 保留 10 分钟
        /// </summary>
        List<ADSingle> samples = new List<ADSingle>();
        /// <summary>
        /// Samples not yet placed, in arrival order. Place removes them from the front only while
        /// the angle data covers their time.
        /// </summary>
        Queue<ADSingle> pending = new Queue<ADSingle>();
        /// <summary>
        /// Open frames keyed by rotation count. The sorted order lets Place finish them oldest
        /// first and take the last one as the current frame.
        /// </summary>
        SortedDictionary<int, FrameBuilder> frames = new SortedDictionary<int, FrameBuilder>();
        /// <summary>
        /// Last published temp frame; bulkDb reads it through the delegate set in Init.
        /// </summary>
        BulkDbTempFrameChangedEventArgs tempFrame = new BulkDbTempFrameChangedEventArgs();

        protected abstract IBlowingDetectService Detect { get; }

        /// <summary>
        /// 膜宽 filmWidth 上的探头位置 filmPosH. 1: 角度检测的数据还不到 dt, 以后再放; 否则已放, placement 为 null 时不在膜上
        /// </summary>
        protected abstract int GetFilmInfo(DateTime dt, double filmWidth, double filmPosH, out Placement placement);

        /// <summary>
        /// 第 rotationCnt 次转动的膜, 在 dt 前已经到达探头
        /// </summary>
        protected abstract bool HasReachedProbe(int rotationCnt, DateTime dt);

        protected abstract void Load();

        public abstract void Apply();

        public GM_BlowingFixBase(LanrotecAD7 flyad) : base(flyad)
        {
            GMState = CTRL_STATE.FIX;
            // The handler and Place use ad2thk, param and bulkDb, which only Init supplies.
            flyad.TimeGridEvent += flyad_TimeGridEvent;
        }

        public void Init(AD2ThkHandler ad2thk, DynArea dynArea, BlowingFixProfileParam param, HistoryDb historyDb, BulkDb bulkDb)
        {
            this.ad2thk = ad2thk;
            this.dynArea = dynArea;
            this.param = param;
            this.historyDb = historyDb;
            this.bulkDb = bulkDb;
            // The lambda reads the field on each call, so bulkDb sees each replacement Place makes
            // later.
            bulkDb.GetTempFrameAction = () => tempFrame;
            // Runs last so the subclass's stored settings overwrite the property defaults.
            Load();
        }

        public void GetADList(DateTime begin, AsyncCBHandler asyncDelegate, object asyncContext)
        {
            // Answers at once with the kept samples at or after begin. Anything older than ten
            // minutes has already been trimmed.
            asyncDelegate(asyncContext, new GetADListReponse() { datas = samples.Where(s => s.dt >= begin).ToList() });
        }

        void flyad_TimeGridEvent(object sender, TimeGridEventArgs e)
        {
            if (!IsRunning)
                return;
            for (int i = 0; i < e.Data.Length; i++)
            {
                // Values in one event are spaced by Ts from e.Time. For example, with Ts 10 ms the
                // value at i = 3 is stamped e.Time + 30 ms.
                var sample = new ADSingle() { dt = e.Time + TimeSpan.FromTicks(e.Ts.Ticks * i), thk = ad2thk(e.Data[i]) };
                samples.Add(sample);
                pending.Enqueue(sample);
            }
            // The ten minutes count back from this event's start time, not from the wall clock.
            samples.RemoveAll(s => s.dt < e.Time - TimeSpan.FromMinutes(10));
            Place();
        }

        /// <summary>
        /// 螺栓序号 0 ~ NBolts-1: 角度对应的螺栓, 以 OrgBoltNo 为起点, 再经过 Map
        /// </summary>
        int BoltIndex(double angle)
        {
            // Maps an angle in degrees to a 0-based slot, clamped to 0..NBolts-1 so 360° or
            // negative angles stay in range. The slot is then made 1-based by adding OrgBoltNo,
            // wrapping past NBolts. Example with 88 bolts and OrgBoltNo 10: 359° gives slot 87,
            // plus 10 is 97, wrapped to 9, returned as index 8.
            int c = (int)(angle * NBolts / 360.0);
            if (c < 0) c = 0;
            else if (c >= NBolts) c = NBolts - 1;
            c += OrgBoltNo;
            if (c > NBolts) c -= NBolts;
            if (IsUsedMap)
            {
                // Map matches on the 1-based bolt number, and a number with no entry keeps its
                // value. The result is not range-checked here; Place checks it.
                var cell = Map.FirstOrDefault(m => m.OldNo == c);
                if (cell != null) c = cell.NewNo;
            }
            return c - 1;
        }

        void Place()
        {
            // Stays MinValue when no sample could be placed, which skips the finishing step below.
            DateTime lastPlaced = DateTime.MinValue;
            while (pending.Count > 0)
            {
                var sample = pending.Peek();
                // A return of 1 means the angle data does not yet reach this sample's time. The
                // sample stays queued, and since every later sample is newer, the loop stops.
                if (GetFilmInfo(sample.dt, param.FilmWidth, param.FilmPosH, out Placement p) == 1)
                    break;
                // A placed sample leaves the queue even when it is off the film or outside inCV.
                pending.Dequeue();
                lastPlaced = sample.dt;
                if (p == null || !p.inCV)
                    continue;
                // The first sample of a rotation opens its frame, and that sample's direction
                // fixes IsBackw for the whole frame.
                if (!frames.TryGetValue(p.rotationCnt, out FrameBuilder f))
                {
                    f = new FrameBuilder()
                    {
                        RCnt = p.rotationCnt,
                        Time = sample.dt,
                        IsBackw = p.direction == DIRECTION.BACKWARD || p.direction == DIRECTION.LEFT,
                        Sum = new double[NBolts],
                        Cnt = new int[NBolts]
                    };
                    frames.Add(p.rotationCnt, f);
                }
                // EndTime and velocity follow every placed sample. A sample with NaN thickness
                // still moves them and only skips the sums.
                f.EndTime = sample.dt;
                f.FilmVelocity = p.filmVelocity;
                if (double.IsNaN(sample.thk))
                    continue;
                int idx = BoltIndex(p.angle);
                if (idx >= 0 && idx < NBolts)
                {
                    f.Sum[idx] += sample.thk;
                    f.Cnt[idx]++;
                }
            }
            if (lastPlaced == DateTime.MinValue)
                return;

            // Oldest first: a frame is complete once film of the next rotation has reached the
            // probe by the newest placed time. The first incomplete frame stops the loop, so
            // frames finish in order. ToList allows removal while iterating.
            foreach (var f in frames.Values.ToList())
            {
                if (!HasReachedProbe(f.RCnt + 1, lastPlaced))
                    break;
                frames.Remove(f.RCnt);
                Finish(f);
            }
            // The newest open frame is shown with NaN for bolts that have no sample yet.
            var current = frames.Values.LastOrDefault();
            if (current != null)
            {
                tempFrame = new BulkDbTempFrameChangedEventArgs() { Time = current.Time, EndTime = current.EndTime, StartIndex = 0, D = current.Thicks() };
                bulkDb.SetTempFrame(tempFrame.Time, tempFrame.EndTime, tempFrame.StartIndex, tempFrame.D);
            }
        }

        void Finish(FrameBuilder f)
        {
            // RPeriod, RAngle and FilmLength are read from Detect at finishing time, not from when
            // the frame began.
            var e = new RenZiJiaDataEventArgs()
            {
                Time = f.Time,
                EndTime = f.EndTime,
                IsBackw = f.IsBackw,
                RPeriod = Detect.RenZiJiaPeriod,
                RCnt = f.RCnt,
                K = param.K,
                OrgBoltNo = OrgBoltNo,
                RAngle = Detect.RAngle,
                FilmLength = Detect.FilmLength,
                FilmVelocity = f.FilmVelocity,
                Thicks = f.Thicks(),
                Boltmap = IsUsedMap ? Map.ToList() : null
            };
            DataEvent?.Invoke(this, e);

            //数据属于当前产品
            var profile = historyDb.localDb.CurrProfile;
            // Only a missing profile or a different PName starts a new profile. A change to
            // OrderNo, Target or tolerance alone does not.
            if (profile == null || profile.PName != param.PName)
            {
                historyDb.AddProfile(new Db_Profile()
                {
                    PName = param.PName,
                    OrderNo = param.OrderNo,
                    Number = param.Number,
                    Target = param.Target,
                    TolerancePercent = param.TolerancePercent
                });
            }
            historyDb.AddScanData(Lc_AutoMapperProfile.Mapper.Map<Lc_ScanData>(e));
        }
    }

    /// <summary>
    /// 摆动人字架的定点测厚
    /// </summary>
    public class GM_BlowingFix : GM_BlowingFixBase
    {
        /// <summary>
        /// Relative path, so the file is read and written in the current directory.
        /// </summary>
        const string file_path = "blowingfix.json";

        public BlowingDetect mPDetect = new BlowingDetect();

        protected override IBlowingDetectService Detect { get { return mPDetect; } }

        /// <summary>
        /// The detector is set up from the same flyad and its own stored parameters before Init
        /// later calls Load.
        /// </summary>
        public GM_BlowingFix(LanrotecAD7 flyad) : base(flyad)
        {
            mPDetect.Init(flyad);
            mPDetect.Load();
            mPDetect.CheckParamErr();
        }

        protected override int GetFilmInfo(DateTime dt, double filmWidth, double filmPosH, out Placement placement)
        {
            placement = null;
            int ret = mPDetect.GetFilmInfo(out BlowingDetect.FilmInfo info, dt, filmWidth, filmPosH);
            // A null info leaves placement null, so Place drops the sample as off the film. Here
            // inCV comes from the detector.
            if (info != null)
                placement = new Placement() { angle = info.angle1, direction = info.direction, filmVelocity = info.filmVelocity, rotationCnt = info.rotationCnt, inCV = info.inCV };
            return ret;
        }

        protected override bool HasReachedProbe(int rotationCnt, DateTime dt)
        {
            // True only when the detector can give the time at which that rotation's film reaches
            // the probe and that time is at or before dt.
            return mPDetect.GetLimitTime(rotationCnt, mPDetect.FilmLength, out DateTime reached) == BlowingDetect.GetLimitTimeResult.OK && reached <= dt;
        }

        protected override void Load()
        {
            BlowingFixJsonDb jsondb = null;
            // A present but unreadable file leaves jsondb null and every setting at its default.
            // Only a missing file takes values from Update.GM_BlowingFix.
            if (System.IO.File.Exists(file_path))
            {
                try
                {
                    jsondb = Newtonsoft.Json.JsonConvert.DeserializeObject<BlowingFixJsonDb>(System.IO.File.ReadAllText(file_path));
                }
                catch
                {
                }
            }
            else
            {
                jsondb = Update.GM_BlowingFix.ToJsonDb();
            }
            if (jsondb != null)
                BlowingFixJsonDb.Mapper.Map(jsondb, this);
        }

        public override void Apply()
        {
            // Writes the mapped settings to the same file that Load reads.
            var jsondb = BlowingFixJsonDb.Mapper.Map<BlowingFixJsonDb>(this);
            System.IO.File.WriteAllText(file_path, Newtonsoft.Json.JsonConvert.SerializeObject(jsondb, Newtonsoft.Json.Formatting.Indented));
        }
    }
}
