/*
 * Holds one thickness/heat frame with its average thickness, thickness and heat percentage arrays,
 * and a stability state starting at IDLE.
 */
using LANROTEC.ZALBETO.Server.Model;

namespace LANROTEC.ZALBETO.Common
{
    public class LanrotecData_FeedbackHeat
    {
        public Lc_ThickHeat thickHeat;
        public double ThickAvg;
        public double[] ThickPercents;
        public double[] HeatPercents;

        /// <summary>
        /// 稳定状态
        /// </summary>
        public STABILITY Stability = STABILITY.IDLE;
    }
}
