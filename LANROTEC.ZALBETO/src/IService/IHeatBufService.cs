/*
 * Declares a heat buffer service that notifies property changes. Its settable inputs are a curve,
 * a stable range, thresholds and a search angle range, and it has an Apply operation. Read-only
 * results include the best bolt and Kp, the maximum R with its ids and time, the current R and
 * sigma, and per-bolt stability flags.
 */
using LANROTEC.ZALBETO.Common;
using System;
using System.ComponentModel;

namespace LANROTEC.ZALBETO.IService
{
    public interface IHeatBufService : INotifyPropertyChanged
    {
        int[] HeatEffectCurve { get; set; }

        int StableRange { get; set; }

        double ThresholdR { get; set; }

        int ThresholdMaxMin { get; set; }

        int ThresholdSigmaMax { get; set; }

        TimeSpan Delay { get; }

        int SearchAngleRange { get; set; }

        int BestOrgBoltNo { get; }

        double BestKp { get; }

        double MaxR { get; }

        int MaxMin { get; }

        long MaxR_Id0 { get; }

        long MaxR_Id1 { get; }

        DateTime MaxR_Time { get; }

        /// <summary>
        /// Any negative value names the error cause.
        /// </summary>
        STABILITY Stability { get; }

        double CurrR { get; }

        double Curr2Sigma { get; }

        DateTime CurrTime { get; }

        bool[] BoltIsStable { get; }

        void Apply();
    }
}
