/*
 * Judges whether a new feedback record is stable against the previous buffered record and
 * publishes the verdict through SetStability.
 */
using System;
using System.Linq;
using LANROTEC.ZALBETO.Common;
using MyMath = LANROTEC.ZALBETO.Common.MyMath;

namespace LANROTEC.ZALBETO.Server
{
    public partial class HeatBuf
    {
        /// <summary>
        /// 与上一个缓存的数据比较:
        /// 加热量变化小于 ThresholdMaxMin 时, 每个螺栓的厚度变化在 StableRange 内即稳定;
        /// 加热量变化大时, 厚度变化与加热效果的相关性达到 ThresholdR 即稳定, 并记录最佳的起始螺栓号与比例系数
        /// </summary>
        private void UpdateStable3(LanrotecData_FeedbackHeat d)
        {
            var d_last = mData.LastOrDefault();
            if (d_last == null || d_last.thickHeat.RAngle != d.thickHeat.RAngle || d_last.thickHeat.FilmLength != d.thickHeat.FilmLength)
            {
                //没有可比较的数据, 或者人字架参数变了
                mData.Clear();
                // The new record becomes the only buffered entry, so the next record is compared
                // with it.
                d.Stability = d_last == null ? STABILITY.IDLE : STABILITY.ERROR_PARAM_CHANGED;
                // r = -1 and an all-false array mark every bolt unstable.
                SetStability(d, -1, new bool[BoltCnt]);
                return;
            }

            GetPercentDatas3(d, d_last, out double[] thickpercents_diff, out double[] heatpercents_diff);
            //加热量按整数倍放大到螺栓, 可能比厚度短
            thickpercents_diff = thickpercents_diff.Take(heatpercents_diff.Length).ToArray();
            CalR(thickpercents_diff, heatpercents_diff, out bool[] isStable);
            LastHeatDiffMaxMin = (int)MyMath.CalMaxMin(heatpercents_diff);
            double r = Misc.MyMath.Correl(thickpercents_diff, heatpercents_diff);

            // Small heat change: a bolt with NaN thickness counts as stable, so only bolts that
            // have data can fail the check.
            if (LastHeatDiffMaxMin < ThresholdMaxMin)
            {
                bool allStable = thickpercents_diff.Select((t, i) => double.IsNaN(t) || isStable[i]).All(s => s);
                d.Stability = allStable ? STABILITY.OK_CORREL : STABILITY.ERROR_THICK_CHANGED;
            }
            else if (r >= ThresholdR)
            {
                d.Stability = STABILITY.OK_HEAT_AND_THICK_CORREL;
                // Only a better correlation than any seen so far replaces the recorded best pair,
                // slope and origin.
                if (r > MaxR)
                {
                    MaxR = r;
                    MaxMin = LastHeatDiffMaxMin;
                    MaxR_Id0 = d.thickHeat.ID;
                    MaxR_Id1 = d_last.thickHeat.ID;
                    MaxR_Time = d.thickHeat.Time;
                    // Slope of thickness diff over heat diff becomes BestKp.
                    Misc.MyMath.Linest(heatpercents_diff, thickpercents_diff, out double kp, out double b);
                    BestKp = kp;
                    // NaN thicknesses count as 0 for the shift search. The range is a fraction of
                    // the circle, for example 36° gives 0.1.
                    MyMath.CalBestMove(heatpercents_diff, thickpercents_diff.Select(t => double.IsNaN(t) ? 0 : t).ToArray(), SearchAngleRange / 360.0, out int move, out double maxr);
                    BestOrgBoltNo = OrgBoltNoOffset(d.thickHeat.OrgBoltNo, move);
                }
            }
            else
            {
                d.Stability = STABILITY.ERROR_CORREL;
            }
            SetStability(d, r, isStable);
        }

        void SetStability(LanrotecData_FeedbackHeat d, double r, bool[] isStable)
        {
            // Also appends d to the buffer, so the record's own Stability and the published one
            // match.
            Stability = d.Stability;
            CurrR = r;
            BoltIsStable = isStable;
            DataAdd(d);
        }
    }
}
