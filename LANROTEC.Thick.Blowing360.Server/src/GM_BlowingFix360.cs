/*
 * Fixed-point thickness for the rotating frame: plugs BlowingDetect360 into GM_BlowingFixBase for
 * sample placement and probe-arrival checks. Settings are stored in blowingfix360.json, which Load
 * reads and Apply writes.
 */
using System;
using BriveNia;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.Server;

namespace LANROTEC.Thick.Blowing360.Server
{
    /// <summary>
    /// 旋转 360° 人字架的定点测厚
    /// </summary>
    public class GM_BlowingFix360 : GM_BlowingFixBase
    {
        const string file_path = "blowingfix360.json";

        public BlowingDetect360 mPDetect = new BlowingDetect360();

        protected override IBlowingDetectService Detect { get { return mPDetect; } }

        /// <summary>
        /// The detector is set up from the same flyad and its stored parameters before Init calls
        /// Load.
        /// </summary>
        public GM_BlowingFix360(LanrotecAD7 flyad) : base(flyad)
        {
            mPDetect.Init(flyad);
            mPDetect.Load();
            mPDetect.CheckParamErr();
        }

        protected override int GetFilmInfo(DateTime dt, double filmWidth, double filmPosH, out Placement placement)
        {
            placement = null;
            int ret = mPDetect.GetFilmInfo(out BlowingDetect360.FilmInfo info, dt, filmWidth, filmPosH);
            if (info != null)
                placement = new Placement() { angle = info.angle1, direction = info.direction, filmVelocity = info.filmVelocity, rotationCnt = info.rotationCnt, inCV = true };
            return ret;
        }

        protected override bool HasReachedProbe(int rotationCnt, DateTime dt)
        {
            // True only when the detector gives an arrival time for that rotation's film that is
            // at or before dt.
            return mPDetect.GetLimitTime(rotationCnt, mPDetect.FilmLength, out DateTime reached) == BlowingDetect360.GetLimitTimeResult.OK && reached <= dt;
        }

        protected override void Load()
        {
            // With no file, the defaults stay; unlike GM_BlowingFix, there is no other source to
            // fall back on.
            if (!System.IO.File.Exists(file_path))
                return;
            try
            {
                // A read or parse failure is swallowed below and leaves the current settings.
                var jsondb = Newtonsoft.Json.JsonConvert.DeserializeObject<BlowingFix360JsonDb>(System.IO.File.ReadAllText(file_path));
                BlowingFix360JsonDb.Mapper.Map(jsondb, this);
            }
            catch
            {
            }
        }

        public override void Apply()
        {
            var jsondb = BlowingFix360JsonDb.Mapper.Map<BlowingFix360JsonDb>(this);
            System.IO.File.WriteAllText(file_path, Newtonsoft.Json.JsonConvert.SerializeObject(jsondb, Newtonsoft.Json.Formatting.Indented));
        }
    }
}
