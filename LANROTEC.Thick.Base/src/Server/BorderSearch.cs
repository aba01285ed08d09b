/*
 * Border search on a scan profile. BorderSearch keeps its tuning parameters, saved as JSON at
 * param_path, and one BorderWithOk per direction, with index 0 forward and index 1 backward; their
 * real ranges are what Border_Forw and Border_Backw return. FindFilm_Threshold marks samples whose
 * AD differs from the air value TempAD by more than a threshold, and takes the film as the span
 * from the first to the last run of at least N such samples. Runtime results are JsonIgnore, so
 * Apply saves only the settings.
 */
using System;
using System.ComponentModel;
using System.IO;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using Misc;
using Newtonsoft.Json;

namespace LANROTEC.Thick.Base.Server
{
    /// <summary>
    /// 一个方向的边界
    /// </summary>
    public class BorderWithOk
    {
        public Range value = new Range();
        /// <summary>
        /// 实际的膜边界
        /// </summary>
        public Range real = new Range();
        public bool isBeginOk;
        public bool isEndOk;

        /// <summary>
        /// 传感器中心在边界外 sensorWidth/2 时, 传感器刚离开膜; 实际边界向内收 sensorWidth/2
        /// </summary>
        public void UpdateReal(int sensorWidth)
        {
            // Uses integer division: sensorWidth 20 turns value 100..900 into real 110..890, and
            // an odd width of 21 shrinks each side by 10.
            real.Begin = value.Begin + sensorWidth / 2;
            real.End = value.End - sensorWidth / 2;
        }
    }

    /// <summary>
    /// 搜边: 在有效范围内, 与空气 AD (TempAD) 相差超过 TempRange 的连续 N 个数据是膜
    /// </summary>
    public class BorderSearch : IBorderSearchService
    {
        [JsonIgnore]
        public string param_path = "bordersearch.json";

        public bool Enable { get; set; } = true;
        public bool IsBreakDetect { get; set; }
        public Range Valid { get; set; } = new Range() { Begin = 0, End = 8000 };
        public bool TempADBySet { get; set; }
        public int TempAD { get; set; } = 50000;
        public int TempRange { get; set; } = 500;
        public bool IsTempRangeByPercent { get; set; }
        public double TempRangePercent { get; set; } = 0.02;
        public int N { get; set; } = 3;
        public int SensorWidth { get; set; } = 20;
        public int N2 { get; set; } = 20;
        public int N3 { get; set; }

        [JsonIgnore]
        public Range Border_Backw { get { return borders[1].real; } }
        [JsonIgnore]
        public Range Border_Forw { get { return borders[0].real; } }
        [JsonIgnore]
        public Range Border { get; } = new Range();
        [JsonIgnore]
        public int Width { get; protected set; }
        [JsonIgnore]
        public int Mid { get; protected set; }
        [JsonIgnore]
        public DateTime UpdateTime { get; protected set; }
        [JsonIgnore]
        public int ProductWidth { get { return Border.Width; } }

        protected BorderSearchGetViewReponse getViewReponse;
        protected BorderWithOk[] borders = new BorderWithOk[] { new BorderWithOk(), new BorderWithOk() };

        public event PropertyChangedEventHandler PropertyChanged;

        public BorderSearch()
        {
        }

        public BorderSearch(string param_path)
        {
            this.param_path = param_path;
            // Values in the file overwrite the defaults; settings absent from the file keep their
            // initializers.
            if (File.Exists(param_path))
                JsonConvert.PopulateObject(File.ReadAllText(param_path), this);
        }

        public void Apply()
        {
            File.WriteAllText(param_path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public void GetView(AsyncCBHandler asyncDelegate, object asyncContext)
        {
            asyncDelegate(asyncContext, getViewReponse);
        }

        public virtual bool FindFilm(DIRECTION direction, int posOfGrid, int gridBegin, int[] dat)
        {
            return false;
        }

        /// <summary>
        /// 在 [validBegin, validEnd] 找膜: 第一段与最后一段连续 N 个与 TempAD 相差超过范围的数据;
        /// 边界在有效范围的端点上时, 不 Ok
        /// </summary>
        protected bool FindFilm_Threshold(int[] dat, int validBegin, int validEnd, out int begin, out int end, out bool isBeginOk, out bool isEndOk)
        {
            begin = end = -1;
            isBeginOk = isEndOk = false;
            // Clamps the search window to the array so the loop cannot index past the data.
            validBegin = Math.Max(validBegin, 0);
            validEnd = Math.Min(validEnd, dat.Length - 1);
            // Percent mode scales the air value, so TempAD 50000 with 0.02 gives a threshold of
            // 1000; otherwise TempRange is used as it is.
            int range = IsTempRangeByPercent ? (int)(TempAD * TempRangePercent) : TempRange;
            int cnt = 0;
            for (int i = validBegin; i <= validEnd; i++)
            {
                bool isFilm = MyBase.ISVALIDATA(dat[i]) && Math.Abs(dat[i] - TempAD) > range;
                // Invalid samples reset the run count, just as non-film samples do.
                cnt = isFilm ? cnt + 1 : 0;
                if (cnt >= N)
                {
                    // begin is fixed by the first run that reaches N (with N = 3 and film at 5, 6,
                    // 7 it becomes 5 at i = 7). end follows every later qualifying sample, so gaps
                    // between runs fall inside the film.
                    if (begin < 0)
                        begin = i - N + 1;
                    end = i;
                }
            }
            if (begin < 0)
                return false;
            // A border lying on a window edge may continue beyond it, so that side is reported as
            // not Ok.
            isBeginOk = begin > validBegin;
            isEndOk = end < validEnd;
            return true;
        }
    }
}
