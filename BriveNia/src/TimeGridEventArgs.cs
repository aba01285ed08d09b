/*
 * Event data holding an int sample array with a DateTime and a TimeSpan; the parameterless
 * constructor leaves all three unset.
 */
using System;

namespace BriveNia
{
    public class TimeGridEventArgs : EventArgs
    {
        public TimeGridEventArgs()
        {
        }
        public TimeGridEventArgs(DateTime time, TimeSpan tspan, int[] data )
        {
            Time = time;
            Ts = tspan;
            Data= data;
        }

        public int[] Data { get; set; }
        public TimeSpan Ts { get; set; }
        public DateTime Time { get; set; }

    }
}
