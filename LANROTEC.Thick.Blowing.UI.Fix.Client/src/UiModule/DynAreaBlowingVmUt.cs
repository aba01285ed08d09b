/*
 * Holds fixed sample values for angle, direction, period, elapsed time and film velocity. No shown
 * code changes them.
 */
using Misc;
using PropertyChanged;
using System;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public  class DynAreaBlowingVmUt : INotifyPropertyChanged
    {
        public double Angle { get; set; } = -170.2;
        public DIRECTION Direction { get; set; } = DIRECTION.FROM_UPPERSIDE;
        /// <summary>
        /// Sample values: a 12.3-minute period, with 3.3 minutes elapsed.
        /// </summary>
        public TimeSpan RenZiJiaPeriod { get; set; } = TimeSpan.FromMinutes(12.3);
        public TimeSpan PastTime { get; set; } = TimeSpan.FromMinutes(3.3);
        public double FilmVelocity { get; set; } = 50.1;

        // Tip: 去除编译警告
#pragma warning disable CS0067
        public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore CS0067
    }
}
