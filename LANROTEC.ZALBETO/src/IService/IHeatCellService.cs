/*
 * Declares a heat cell service that notifies property changes. It has tunable parameters and an
 * automatic routine that reports its status, message and id pair. It exposes per-channel heat,
 * offset, pre-heat and current arrays, and operations to modify, clear, calculate, smooth and
 * apply heats.
 */
using System;
using System.ComponentModel;

namespace LANROTEC.ZALBETO.IService
{
    /// <summary>
    /// Values rise from Init through Step2 to the two end states, Success and Fail.
    /// </summary>
    public enum AutoONoStatusEnum
    {
        Init = 0,
        Step2 = 1,
        Success = 2,
        Fail = 3,
    }

    public interface IHeatCellService : INotifyPropertyChanged
    {
        double Kp { get; set; }

        double ThresholdHeatSigma { get; set; }

        int CtrlLine { get; set; }

        int MaxHeat { get; set; }

        bool IsAutoONo { get; set; }

        AutoONoStatusEnum AutoONoStatus { get; }

        string AutoONoMsg { get; }

        long AutoONoId0 { get; }

        long AutoONoId1 { get; }

        double[] ThickPercents { get; }

        DateTime HTime { get; }

        int[] Heats { get; }

        int[] Offsets { get; }

        int[] PreHeats { get; }

        int[] Currs { get; }

        double MaxHeatSigma { get; }

        void Apply();

        void ModifyOffset(int idx, int change);

        void ModifyBase(int change);

        void ClearOffsets();

        void ClearPreHeats();

        void Cal();

        void Smooth();

        void HeatApply();
    }
}
