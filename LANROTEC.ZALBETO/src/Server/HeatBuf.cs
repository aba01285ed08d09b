/*
 * Turns each thickness-and-heat sample into a thickness profile and a mean-removed heat profile,
 * keeps a bounded history of accepted samples, tracks a stability state, and stores its tuning
 * thresholds in a JSON file. The constructor loads the settings from heatbuf.json through
 * HeatBufJsonDb and AutoMapper, writes the defaults if loading fails, and then resets any
 * out-of-range values. Add is the entry point for each sample. It checks the array lengths,
 * normalises the data, updates the current snapshot, and then either sets an error state or passes
 * a buffered record to UpdateStable3. Because Add rejects samples whose lengths differ from the
 * configured counts, call Init_boltCnt and Init_channelCnt before feeding data whose sizes differ
 * from 100 and 20. The private helpers line up profiles across bolt-number rotations and compare
 * each bolt's thickness change with its heat change divided by Kp.
 */
using LANROTEC.ZALBETO.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LANROTEC.ZALBETO.IService;
using LANROTEC.ZALBETO.Server.Model;
using Misc;
using Newtonsoft.Json;
using AutoMapper;
using System.Collections.Concurrent;
using MyMath = LANROTEC.ZALBETO.Common.MyMath;

namespace LANROTEC.ZALBETO.Server
{
    /// <summary>
    /// 温压数据的缓存和稳定判断
    /// </summary>
    public partial class HeatBuf : IHeatBufService, INotifyPropertyChanged
    {
        #region data
        /// <summary>效果曲线</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int[] _HeatEffectCurve = new[] { 3, 4, 5, 6, 5, 4, 3 };
        /// <summary>
        /// 稳定值域, 计算完成后，偏差的绝对值小于等于这个即可认为稳定
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _StableRange = 2;
        /// <summary>
        /// 相关性阈值(到搬运站的时间)
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _ThresholdR = 0.7;
        /// <summary>
        /// 出口板厚与入口均值板厚最大偏差 阈值[且]
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _ThresholdMaxMin = 40;
        /// <summary>
        /// 出口板厚分布标准偏差 阈值
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _ThresholdSigmaMax = 25;
        /// <summary>
        /// 延时补偿
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan _Delay = TimeSpan.FromSeconds(100);
        /// <summary>搜索的角度范围</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _SearchAngleRange = 120;


        /// <summary>记录的最佳替代的螺栓号</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _BestOrgBoltNo = -1;
        /// <summary>记录的最好的比例系数</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _BestKp = -1;
        /// <summary>记录的最高的稳定系数</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _MaxR = -1;
        /// <summary>记录的最高的稳定最大最小差值</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _MaxMin = -1;
        /// <summary>记录的最佳搜索角度的板厚时间索引</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _MaxR_Id0 = -1;
        /// <summary>记录的最佳搜索角度的温度时间索引</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _MaxR_Id1 = -1;
        /// <summary>记录的最佳搜索角度的温度时间</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime _MaxR_Time = DateTime.MinValue;


        /// <summary>当前的稳定状态，超前搜索相关性，规则判断，不能确定</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private STABILITY _Stability = STABILITY.IDLE;
        /// <summary>角度补偿是调整的结果之后返回的相关性</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _CurrR = -1;
        /// <summary>厚度分布的标准标准偏差</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Curr2Sigma = -1;
        /// <summary>厚度分布的时间</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime _CurrTime = DateTime.MinValue;
        /// <summary>当前每个螺栓是否已经稳定</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool[] _BoltIsStable = null;


        /// <summary>当前的比例系数</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Kp = 3.0;
        #endregion data

        /// <summary>历史数据缓存</summary>
        public List<LanrotecData_FeedbackHeat> mData;

        #region 辅助变量
        /// <summary> 螺栓总个数 </summary>
        int BoltCnt = 100;
        /// <summary> 温度总个数 </summary>
        int ChannelCnt = 20;

        /// <summary> 历史数据缓存个数 </summary>
        int BufSize = 60;
        /// <summary> 厚度百分比 </summary>
        public double[] ThickPercents = null;
        /// <summary> 当前入口侧的原始螺栓号(温度标尺) </summary>
        public int OrgBoltNo = 1;
        /// <summary> 上一次调整的幅度 </summary>
        public int LastHeatDiffMaxMin = 0;
        #endregion 辅助变量

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>效果曲线</summary>
        public int[] HeatEffectCurve
        {
            get { return _HeatEffectCurve; }
            set { _HeatEffectCurve = value; }
        }
        /// <summary>搜索的角度范围</summary>
        public int SearchAngleRange
        {
            get { return _SearchAngleRange; }
            set { _SearchAngleRange = value; }
        }
        /// <summary>
        /// 稳定值域, 计算完成后，偏差的绝对值小于等于这个即可认为稳定
        /// </summary>
        public int StableRange
        {
            get { return _StableRange; }
            set
            {
                if (_StableRange == value)
                    return;
                _StableRange = value;
            }
        }
        /// <summary>
        /// 相关性阈值(到搬运站的时间)
        /// </summary>
        public double ThresholdR
        {
            get { return _ThresholdR; }
            set
            {
                if (_ThresholdR == value)
                    return;
                _ThresholdR = value;
            }
        }
        /// <summary>
        /// 出口板厚与入口均值板厚最大偏差 阈值[且]
        /// </summary>
        public int ThresholdMaxMin
        {
            get { return _ThresholdMaxMin; }
            set
            {
                if (_ThresholdMaxMin == value)
                    return;
                _ThresholdMaxMin = value;
            }
        }
        /// <summary>
        /// 出口板厚分布标准偏差 阈值
        /// </summary>
        public int ThresholdSigmaMax
        {
            get { return _ThresholdSigmaMax; }
            set
            {
                if (_ThresholdSigmaMax == value)
                    return;
                _ThresholdSigmaMax = value;
            }
        }
        /// <summary>
        /// 延时补偿
        /// </summary>
        public TimeSpan Delay
        {
            get { return _Delay; }
            set
            {
                if (TimeSpan.Equals(_Delay, value))
                    return;
                _Delay = value;
            }
        }
        /// <summary>记录的最佳替代的螺栓号</summary>
        public int BestOrgBoltNo
        {
            get { return _BestOrgBoltNo; }
            set
            {
                if (_BestOrgBoltNo == value) return;
                _BestOrgBoltNo = value;
            }
        }
        /// <summary>记录的最好的比例系数</summary>
        public double BestKp
        {
            get { return _BestKp; }
            set
            {
                if (_BestKp == value) return;
                _BestKp = value;
            }
        }
        /// <summary>记录的最高的稳定系数</summary>
        public double MaxR
        {
            get { return _MaxR; }
            set
            {
                if (_MaxR == value) return;
                _MaxR = value;
            }
        }
        /// <summary>记录的最高的稳定最大最小差值</summary>
        public int MaxMin
        {
            get { return _MaxMin; }
            set
            {
                if (_MaxMin == value) return;
                _MaxMin = value;
            }
        }
        /// <summary>记录的最佳搜索角度的板厚时间索引</summary>
        public long MaxR_Id0
        {
            get { return _MaxR_Id0; }
            // Only this class can set the index, so callers see the best-search index through the
            // getter alone.
            private set
            {
                if (_MaxR_Id0 == value) return;
                _MaxR_Id0 = value;
            }
        }
        /// <summary>记录的最佳搜索角度的温度时间索引</summary>
        public long MaxR_Id1
        {
            get { return _MaxR_Id1; }
            private set
            {
                if (_MaxR_Id1 == value) return;
                _MaxR_Id1 = value;
            }
        }
        /// <summary>记录的最佳搜索角度的温度时间</summary>
        public DateTime MaxR_Time
        {
            get { return _MaxR_Time; }
            private set
            {
                if (DateTime.Equals(_MaxR_Time, value)) return;
                _MaxR_Time = value;
            }
        }

        /// <summary>当前的稳定状态，超前搜索相关性，规则判断，不能确定</summary>
        public STABILITY Stability
        {
            get { return _Stability; }
            protected set
            {
                if (_Stability == value) return;
                _Stability = value;
            }
        }
        /// <summary>当前的稳定性系数</summary>
        public double CurrR
        {
            get { return _CurrR; }
            set
            {
                if (_CurrR == value) return;
                _CurrR = value;
            }
        }

        /// <summary>厚度分布的标准标准偏差</summary>
        public double Curr2Sigma
        {
            get { return _Curr2Sigma; }
            set { _Curr2Sigma = value; }
        }
        /// <summary>厚度分布的时间</summary>
        public DateTime CurrTime
        {
            get { return _CurrTime; }
            set
            {
                if (DateTime.Equals(_CurrTime, value)) return;
                _CurrTime = value;
            }
        }
        /// <summary>当前每个螺栓是否已经稳定</summary>
        public bool[] BoltIsStable
        {
            get { return _BoltIsStable; }
            private set { _BoltIsStable = value; }
        }

        /// <summary>
        /// 最好的比例系数，这个应该是出口厚度最终控制目标不变的情况下，入口侧的厚度均值和温度均值之间的反向的线性转换的比例
        /// Kp =  (thick_avg  - base_thick) / (heat_avg - base_heat)
        /// when target OExit changed:
        ///     base_thick -= delta_Kp
        /// when K=0 => |thick_avg = base_thick|
        /// 
        /// 补偿温度差值的线性公式
        ///     Heat_Diff  =  Thick_Diff / Kp
        ///     U = - Heat_Diff
        /// </summary>
        public double Kp
        {
            get { return _Kp; }
            set
            {
                if (_Kp == value)
                    return;
                _Kp = value;
            }
        }

        /// <summary>HeatBuf文件绝对路径</summary>
        private string file_path = "heatbuf.json";

        /// <summary>
        /// The history list must exist before Load runs, because AutoMapper maps onto this same
        /// instance. Afterwards the parameters are either those loaded from the file or the
        /// initializer defaults.
        /// </summary>
        public HeatBuf()
        {
            mData = new List<LanrotecData_FeedbackHeat>();

            // If the file is missing or cannot be read or deserialised, the current field defaults
            // are written out, so the next start finds a file to load.
            if (!Load())
            {
                Save();
            }
            // Runs after loading, so values edited by hand in the JSON file are also brought back
            // into range.
            checkParamErr();
        }

        /// <summary>
        /// 检查参数合法性
        /// </summary>
        private void checkParamErr()
        {
            // Each check replaces an out-of-range value with a fixed value. With StableRange of 0
            // or 11 it becomes 4, a ThresholdR of 0.95 becomes 0.6, and a ThresholdMaxMin of 5
            // becomes 40.
            if (StableRange < 1 || StableRange > 10)
            {
                StableRange = 4;
            }
            if (ThresholdR < 0.1 || ThresholdR > 0.9)
            {
                ThresholdR = 0.6;
            }
            if (ThresholdMaxMin < 10 || ThresholdMaxMin > 90)
            {
                ThresholdMaxMin = 40;
            }
        }

        /// <summary>
        /// 当最佳替代搜索完成，需要执行调整
        /// </summary>
        public void SetToBestThickPercents()
        {
            // The state below is set even when MoveThickPercents returns false, which happens when
            // ThickPercents is null or already starts at BestOrgBoltNo.
            MoveThickPercents(BestOrgBoltNo);

            Stability = STABILITY.OK_CORREL;
            // Marks all BoltCnt bolts stable and copies the recorded best correlation into CurrR,
            // so the adopted alignment reads as fully correlated.
            bool[] isStable = new bool[BoltCnt];
            for (int j = 0; j < isStable.Count(); j++)
                isStable[j] = true;
            CurrR = MaxR;
            BoltIsStable = isStable;
        }

        /// <summary>
        /// 手动干预，使得"入口侧的螺栓号"复位至奇数首件
        /// </summary>
        public bool MoveThickPercents(int orgBoltNo)
        {
            // The move happens only when a profile exists and the start bolt really changes. The
            // return value reports whether the profile moved.
            if (ThickPercents != null
                && OrgBoltNo != orgBoltNo)
            {
                // Shifts by the difference between the bolt numbers. Going from OrgBoltNo 1 to 5
                // moves the profile by 4, and going from 5 to 1 moves it by -4.
                ThickPercents = MyMath.Move(ThickPercents, orgBoltNo - OrgBoltNo);
                OrgBoltNo = orgBoltNo;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Clears the history because buffered records were sized for the old bolt count and could
        /// not be compared with new ones.
        /// </summary>
        public void Init_boltCnt(int boltCnt)
        {
            BoltCnt = boltCnt;
            mData.Clear();
        }
        public void Init_channelCnt(int channelCnt)
        {
            ChannelCnt = channelCnt;
            mData.Clear();
        }

        /// <summary>
        /// 判断是否稳定
        /// =0: idle
        /// >0: stable success
        /// </summary>
        public bool IsStable()
        {
            //1. 大于0就可以了，至少和搬运站温降曲线具有一定的相关性
            if (Stability > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 判断是否不稳定
        /// =0: idle
        /// <0: stable error
        /// </summary>
        public bool IsUnstable()
        {
            // Both checks compare the enum with zero, so a state counts as unstable only when its
            // underlying value is negative. A value of zero makes both IsStable and IsUnstable
            // return false.
            if (Stability < 0)
                return true;
            else
                return false;
        }


        /// <summary>
        ///  添加厚度
        /// </summary>
        /// <param name="thickHeat">厚度与温度理论值</param>
        public bool Add(Lc_ThickHeat thickHeat)
        {
            // False is returned only for a length mismatch. Every sample with matching lengths
            // returns true, even when it is rejected below without being buffered.
            if (thickHeat.Thicks.Count() != BoltCnt)
                return false;
            else if (thickHeat.Heats.Count() != ChannelCnt)
                return false;
            else
            {
                //1. 转换为去均值，在比例
                var thickpercent = MyMath.GetPercent(thickHeat.Thicks);
                // The heat readings are shifted so that their mean is zero, which makes only their
                // shape across the channels count.
                var heatpercent = MyMath.OffsetAvgBe0(thickHeat.Heats.Select(da => (double)da).ToArray());
                // The scale factor uses integer division: 100 bolts over 20 channels gives 5,
                // while 100 over 30 gives 3 and drops the remainder.
                heatpercent = MyMath.ZoomIn(heatpercent, BoltCnt / ChannelCnt);
                //2. 根据温度效果曲线，进行滤波
                var doubleCurve = this.HeatEffectCurve == null
                    ? null
                    : this.HeatEffectCurve.Select(da => (double)da);
                // A null effect curve is passed on as null, which can happen when the loaded JSON
                // has no HeatEffectCurve.
                heatpercent = MyMath.Filter(heatpercent, doubleCurve);
                //3. 统计信息
                var thickavg = thickHeat.Thicks.AverageNoNull();
                var time = thickHeat.Time;
                //4. 缓存
                this.CurrTime = time;
                // The snapshot is updated before the checks, so ThickPercents, OrgBoltNo and
                // Curr2Sigma reflect even samples that are then rejected.
                this.ThickPercents = thickpercent;
                this.OrgBoltNo = thickHeat.OrgBoltNo;
                this.Curr2Sigma = thickpercent.Sigma();
                // An unstable input, or a spread above ThresholdSigmaMax, sets the matching error
                // state, resets CurrR to -1 and makes every bolt unstable with a fresh all-false
                // array. These samples never reach the history.
                if (!thickHeat.IsStable)
                {
                    this.Stability = STABILITY.ERROR_NO_ARRIVE;
                    CurrR = -1;
                    BoltIsStable = new bool[BoltCnt];
                    return true;
                }
                else if (Curr2Sigma > ThresholdSigmaMax)
                {
                    this.Stability = STABILITY.ERROR_SIGMA_OVERSIZE;
                    CurrR = -1;
                    BoltIsStable = new bool[BoltCnt];
                    return true;
                }

                var d = new LanrotecData_FeedbackHeat();
                d.Stability = STABILITY.IDLE;
                d.ThickAvg = thickavg;
                d.ThickPercents = thickpercent;
                d.HeatPercents = heatpercent;
                //存储轧机参数，便于找到缓存中
                var json = JsonConvert.SerializeObject(thickHeat);
                // The serialise and deserialise round trip gives the record its own copy, so later
                // changes the caller makes to thickHeat do not reach the buffered record.
                d.thickHeat = JsonConvert.DeserializeObject<Lc_ThickHeat>(json);
                UpdateStable3(d);
                return true;
            }
        }


        private void DataAdd(LanrotecData_FeedbackHeat d)
        {
            // This acts as a sliding window of BufSize entries: when the window is full, the
            // oldest record is removed before the new one is appended.
            if (mData.Count == BufSize)
            {
                mData.RemoveAt(0);
            }
            mData.Add(d);
        }

        /// <summary>
        /// 计算螺栓号的偏移值
        /// </summary>
        /// <param name="orgBoltNo">原始螺栓号</param>
        /// <param name="offset">偏移量</param>
        private int OrgBoltNoOffset(int orgBoltNo, int offset)
        {
            // Wraps a 1-based bolt number once around the ring. With BoltCnt 100, 95 plus 10 gives
            // 5, and 3 minus 5 gives 98.
            orgBoltNo += offset;
            if (orgBoltNo > BoltCnt)
                orgBoltNo -= BoltCnt;
            else if (orgBoltNo < 1)
                orgBoltNo += BoltCnt;
            return orgBoltNo;
        }
        /// <summary>
        /// 计算这两次的板厚的差值(当螺栓号变化，进行旋转操作) 温度的差值
        /// </summary>
        private void GetPercentDatas3(LanrotecData_FeedbackHeat d, LanrotecData_FeedbackHeat d_last,
            out double[] thickpercents_diff, out double[] heatpercents_diff)
        {
            double[] d_last_ThickPencents;
            // When the two samples start at different bolts, the previous thickness profile is
            // rotated to the current start, so that index i refers to the same bolt in both
            // profiles.
            if (d.thickHeat.OrgBoltNo != d_last.thickHeat.OrgBoltNo)
            {
                //上次的原始螺栓号, 旋转到相同的起点
                d_last_ThickPencents = MyMath.Move(d_last.ThickPercents,
                      d.thickHeat.OrgBoltNo - d_last.thickHeat.OrgBoltNo);
            }
            else
            {
                d_last_ThickPencents = d_last.ThickPercents;
            }
            // The arguments are passed in opposite orders, current then previous for thickness and
            // previous then current for heat. This matches the inverse relation between heat and
            // thickness described on Kp.
            thickpercents_diff = MyMath.GetDiff(d.ThickPercents, d_last_ThickPencents);
            heatpercents_diff = MyMath.GetDiff(d_last.HeatPercents, d.HeatPercents);
        }

        private void CalR(double[] thickpercents_diff, double[] heatpercents_diff, out bool[] isStable)
        {
            var Kp = this.Kp;
            // Kp is raised to at least 1 and the range to at least 1, so a small Kp cannot inflate
            // the scaled heat term and a zero range cannot make every bolt unstable.
            if (Kp < 1)
                Kp = 1;
            int rg = this.StableRange;
            if (rg < 1)
                rg = 1;
            //计算出偏离值
            isStable = new bool[heatpercents_diff.Count()];
            // The loop runs over the heat array's length, so the thickness difference array must
            // have at least as many entries.
            for (int i = 0; i < heatpercents_diff.Count(); i++)
            {
                // A NaN thickness difference leaves that bolt at the default false, meaning
                // unstable.
                if (double.IsNaN(thickpercents_diff[i]))
                {
                    continue;
                }
                // A bolt counts as stable when its thickness change matches its heat change
                // divided by Kp within the range. For example, Kp 3, heat difference 6 and
                // thickness difference 1 give |1 - 2| = 1, which is within a range of 2.
                if (Math.Abs(thickpercents_diff[i] - heatpercents_diff[i] / Kp) <= rg)
                {
                    isStable[i] = true;
                }
            }
        }

        /// <summary>
        /// 应用到参数库，当初始化之后进行。
        /// </summary>
        public void Apply()
        {
            // Writing the file is the only effect, so the current parameters are used again on the
            // next construction.
            Save();
        }

        private bool Load()
        {
            bool result;
            // 判断json存储目录是否存在，只有存在才继续
            if (File.Exists(file_path))
            {
                try
                {
                    string json = File.ReadAllText(file_path);
                    // Only the members present in the file overwrite the defaults set by the field
                    // initializers. AutoMapper then copies the matching members onto this
                    // instance.
                    HeatBufJsonDb db = JsonConvert.DeserializeObject<HeatBufJsonDb>(json);
                    HeatBufJsonDb.Mapper.Map<HeatBufJsonDb, HeatBuf>(db, this);
                    result = true;
                }
                catch
                {
                    // 读取出错，直接当成没有处理
                    result = false;
                }
            }
            else
                result = false;
            return result;
        }
        private void Save()
        {
            try
            {
                // The map copies the members that HeatBufJsonDb declares, so runtime state such as
                // the history, Kp and the stability fields is not written. Any failure while
                // writing is ignored, and the in-memory values stay as they are.
                var db = HeatBufJsonDb.Mapper.Map<HeatBufJsonDb>(this);
                string json = JsonConvert.SerializeObject(db, Formatting.Indented);
                // Create Text File
                File.WriteAllText(file_path, json);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Defines the persisted shape of HeatBuf's tunable parameters. Its initializer values apply
    /// whenever a member is absent from the JSON.
    /// </summary>
    public class HeatBufJsonDb
    {
        /// <summary>
        /// A single static mapper, built once, serves both Save and Load.
        /// </summary>
        static public Mapper Mapper { get; } = new Mapper(
               new MapperConfiguration(c =>
               {
                   // ReverseMap also registers the JSON-to-HeatBuf direction that Load relies on.
                   c.CreateMap<HeatBuf, HeatBufJsonDb>().ReverseMap();
               }));

        /// <summary>
        /// 效果曲线
        /// </summary>
        public int[] HeatEffectCurve;
        /// <summary>
        /// 搜索角度范围
        /// </summary>
        public int SearchAngleRange = 120;
        /// <summary>
        /// 稳定值域, 计算完成后，绝对偏差和滤波偏差的差值小于等于这个则认为同步
        /// </summary>
        public int StableRange = 4;
        /// <summary>
        /// 相关性阈值(到搬运站的时间)
        /// </summary>
        public double ThresholdR = 0.7;
        /// <summary>
        /// 出口板厚与入口均值板厚最大偏差 阈值[且]
        /// </summary>
        public int ThresholdMaxMin = 20;
        /// <summary>
        /// 出口板厚分布标准偏差 阈值
        /// </summary>
        public int ThresholdSigmaMax = 20;
    }
}
