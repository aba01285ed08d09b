/*
 * Holds the heat value of each temperature channel and turns bolt thickness percents into new
 * heats. The constructor fills the saved parameters (Kp, ThresholdHeatSigma, CtrlLine, MaxHeat,
 * IsAutoONo) from heatcell.json, and Apply writes them back; the heat arrays are state and are not
 * saved. Cal builds PreHeats from Heats, Offsets and ThickPercents, Smooth filters them, and
 * HeatApply copies them into Heats once the PreHeatApplyEvent hook allows it. Auto runs that chain
 * on stable data from HeatBuf and can first correct the blowing service's OrgBoltNo. Init, Init3
 * and Init_channelCnt must run before Auto, because Cal reads Offsets at every index of Heats.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.ZALBETO.IService;
using Misc;
using Newtonsoft.Json;
using MyMath = LANROTEC.ZALBETO.Common.MyMath;

namespace LANROTEC.ZALBETO.Server
{
    /// <summary>
    /// 每个温度通道的加热量: 当前值 Heats, 手动偏置 Offsets, 待应用的 PreHeats.
    /// PreHeats 由厚度百分比计算: 厚的螺栓, 它的通道加热量增加 厚度百分比 × Kp
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class HeatCell : IHeatCellService
    {
        #region 参数
        /// <summary>
        /// 加热量与厚度百分比的比例
        /// </summary>
        [JsonProperty]
        public double Kp { get; set; } = 3;
        /// <summary>
        /// 自动时, 一次调整的加热量标准差不能超过它
        /// </summary>
        [JsonProperty]
        public double ThresholdHeatSigma { get; set; } = 10;
        /// <summary>
        /// 控制线: 厚度百分比在 ±CtrlLine 内不调整
        /// </summary>
        [JsonProperty]
        public int CtrlLine { get; set; } = 1;
        /// <summary>
        /// 加热量上限
        /// </summary>
        [JsonProperty]
        public int MaxHeat { get; set; } = 100;
        /// <summary>
        /// 自动找出正确的起始螺栓号
        /// </summary>
        [JsonProperty]
        public bool IsAutoONo { get; set; }
        #endregion

        #region 状态
        public AutoONoStatusEnum AutoONoStatus { get; private set; }
        public string AutoONoMsg { get; private set; }
        public long AutoONoId0 { get; private set; } = -1;
        public long AutoONoId1 { get; private set; } = -1;
        /// <summary>
        /// ThickPercents has one entry per bolt, while Heats, Offsets, PreHeats and Currs have one
        /// entry per channel.
        /// </summary>
        public double[] ThickPercents { get; private set; } = new double[0];
        public DateTime HTime { get; private set; } = DateTime.MinValue;
        public int[] Heats { get; private set; } = new int[0];
        public int[] Offsets { get; private set; } = new int[0];
        public int[] PreHeats { get; private set; } = new int[0];
        public int[] Currs { get; private set; } = new int[0];
        public double MaxHeatSigma { get; private set; }
        #endregion

        /// <summary>
        /// 应用前询问, 返回 false 不应用
        /// </summary>
        public Func<object, bool> PreHeatApplyEvent;
        public event Action<object> AfterHeatApplyEvent;
        public event Action<object> AfterClearOffsetsEvent;
        public event PropertyChangedEventHandler PropertyChanged;

        HeatBuf mHeatBuf;
        IBlowingService mBlowingService;
        int boltCnt = 100;
        /// <summary>
        /// A relative path, so the file is read and written in the process's working directory.
        /// </summary>
        string file_path = "heatcell.json";

        /// <summary>
        /// PopulateObject sets only the JsonProperty members; with no file, the defaults above
        /// stay.
        /// </summary>
        public HeatCell()
        {
            if (File.Exists(file_path))
                JsonConvert.PopulateObject(File.ReadAllText(file_path), this);
        }

        public void Init(HeatBuf heatBuf)
        {
            mHeatBuf = heatBuf;
        }

        public void Init3(IBlowingService blowingService)
        {
            mBlowingService = blowingService;
        }

        /// <summary>
        /// Resets ThickPercents to all zeros, one entry per bolt.
        /// </summary>
        public void Init_boltCnt(int boltCnt)
        {
            this.boltCnt = boltCnt;
            ThickPercents = new double[boltCnt];
        }

        /// <summary>
        /// Resets all four channel arrays to zeros, so any manual offsets are lost when the channel
        /// count is set.
        /// </summary>
        public void Init_channelCnt(int channelCnt)
        {
            Heats = new int[channelCnt];
            Offsets = new int[channelCnt];
            PreHeats = new int[channelCnt];
            Currs = new int[channelCnt];
        }

        /// <summary>
        /// Saves only the opt-in parameters; Heats, Offsets and the other state are not written.
        /// </summary>
        public void Apply()
        {
            File.WriteAllText(file_path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        #region 数据
        /// <summary>
        /// Stores a copy, so later edits to the caller's array do not reach Heats; this overload
        /// raises no PropertyChanged.
        /// </summary>
        public void ModifyHeats(int[] heats)
        {
            Heats = heats.ToArray();
        }

        /// <summary>
        /// An idx outside 0..Heats.Length-1 throws IndexOutOfRangeException.
        /// </summary>
        public void ModifyHeats(int idx, int heat)
        {
            Heats[idx] = heat;
            NotifyPropertyChanged(nameof(Heats));
        }

        public void ModifyCurrs(int[] currs)
        {
            Currs = currs.ToArray();
        }

        public void ModifyCurrs(int idx, int curr)
        {
            Currs[idx] = curr;
            NotifyPropertyChanged(nameof(Currs));
        }

        public void ModifyPreHeats(int[] preHeats)
        {
            PreHeats = preHeats.ToArray();
        }

        public void SetThickPercents(double[] thickPercents)
        {
            ThickPercents = thickPercents.ToArray();
        }
        #endregion

        #region 调整
        /// <summary>
        /// The change accumulates on top of the channel's existing offset, and PreHeats is
        /// recomputed at once.
        /// </summary>
        public void ModifyOffset(int idx, int change)
        {
            Offsets[idx] += change;
            NotifyPropertyChanged(nameof(Offsets));
            Cal();
        }

        /// <summary>
        /// Shifts every channel's offset by the same amount; for example offsets {0, 2} with change
        /// -1 become {-1, 1}.
        /// </summary>
        public void ModifyBase(int change)
        {
            Offsets = Offsets.Select(o => o + change).ToArray();
            Cal();
        }

        public void ClearOffsets()
        {
            Offsets = new int[Offsets.Length];
            Cal();
            // Raised after Cal, so handlers already see PreHeats without offsets.
            AfterClearOffsetsEvent?.Invoke(this);
        }

        public void ClearPreHeats()
        {
            PreHeats = new int[PreHeats.Length];
        }

        /// <summary>
        /// PreHeats = Heats + Offsets + 通道的厚度百分比 × Kp, 在 0 ~ MaxHeat 内
        /// </summary>
        public void Cal()
        {
            // The length of Heats sets the channel count; Offsets must be at least this long.
            int channelCnt = Heats.Length;
            if (channelCnt == 0)
                return;
            // Dead band: NaN and any percent within ±CtrlLine count as 0. With CtrlLine 1, a value
            // of 0.8 becomes 0 and -1.5 stays -1.5.
            double[] percents = ThickPercents.Select(p => double.IsNaN(p) || Math.Abs(p) <= CtrlLine ? 0 : p).ToArray();
            // Bolt values are reduced to channel values by the integer factor bolts / channels,
            // e.g. 100 bolts and 30 channels give 3. With fewer bolts than channels, every channel
            // percent is 0.
            double[] channelPercents = percents.Length >= channelCnt ? MyMath.ZoomOut(percents, percents.Length / channelCnt) : new double[channelCnt];
            // Example: Heats 40, Offset 5, percent 2.4, Kp 3 gives round(7.2) = 7, so 52, then
            // clamped to 0..MaxHeat.
            PreHeats = System.Linq.Enumerable.Range(0, channelCnt)
                .Select(i => Limit(Heats[i] + Offsets[i] + (int)Math.Round(channelPercents[i] * Kp)))
                .ToArray();
            // Measures the spread of the per-channel changes PreHeats - Heats; Auto compares this
            // against ThresholdHeatSigma.
            MaxHeatSigma = PreHeats.Select((h, i) => (double)(h - Heats[i])).Sigma();
        }

        /// <summary>
        /// 相邻通道平滑 (首尾相连)
        /// </summary>
        public void Smooth()
        {
            // Weights are 1, 2, 1 over 4 and wrap around, so channel 0 also uses the last channel.
            // Neighbours 10, 20, 30 give (10 + 40 + 30) / 4 = 20. The new array is built entirely
            // from the old values before it is assigned.
            int n = PreHeats.Length;
            if (n < 3)
                return;
            PreHeats = System.Linq.Enumerable.Range(0, n)
                .Select(i => Limit((int)Math.Round((PreHeats[(i + n - 1) % n] + 2.0 * PreHeats[i] + PreHeats[(i + 1) % n]) / 4)))
                .ToArray();
        }

        int Limit(int heat)
        {
            return Math.Max(0, Math.Min(MaxHeat, heat));
        }

        /// <summary>
        /// If a hook is set and returns false, nothing changes; with no hook, the heats are always
        /// applied. The copy keeps a later Cal from altering the applied Heats.
        /// </summary>
        public void HeatApply()
        {
            if (PreHeatApplyEvent != null && !PreHeatApplyEvent(this))
                return;
            Heats = PreHeats.ToArray();
            HTime = DateTime.Now;
            AfterHeatApplyEvent?.Invoke(this);
        }

        /// <summary>
        /// 自动: 只用 HeatBuf 判断为稳定的数据; 需要时先改正起始螺栓号
        /// </summary>
        public void Auto()
        {
            // Unstable data changes nothing: no OrgBoltNo correction and no Cal.
            if (!mHeatBuf.IsStable())
                return;
            // Correction happens only when enabled, when HeatBuf found a positive best bolt
            // number, and when that number differs from the current one.
            if (IsAutoONo && mHeatBuf.BestOrgBoltNo > 0 && mHeatBuf.BestOrgBoltNo != mBlowingService.OrgBoltNo)
            {
                AutoONoId0 = mHeatBuf.MaxR_Id0;
                AutoONoId1 = mHeatBuf.MaxR_Id1;
                AutoONoMsg = $"{mBlowingService.OrgBoltNo} -> {mHeatBuf.BestOrgBoltNo}";
                // Order matters: the new OrgBoltNo is set and saved, then HeatBuf switches to the
                // percents for that bolt, and these are copied in before Cal uses them.
                mBlowingService.OrgBoltNo = mHeatBuf.BestOrgBoltNo;
                mBlowingService.Apply();
                mHeatBuf.SetToBestThickPercents();
                SetThickPercents(mHeatBuf.ThickPercents);
                AutoONoStatus = AutoONoStatusEnum.Success;
            }
            Cal();
            Smooth();
            // A change spread above the threshold is not applied; PreHeats stays computed and can
            // still be applied by hand.
            if (MaxHeatSigma > ThresholdHeatSigma)
                return;
            HeatApply();
        }
        #endregion

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
