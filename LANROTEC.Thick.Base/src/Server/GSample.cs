/*
 * Sampling window outside the scan range. Init stores the scan ends and clears the done count, and
 * GetSampleRange gives the window for one direction. Do counts a finished sample and raises
 * SampleChangedEvent, and OK reports whether sampling is satisfied.
 */
using System;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    /// <summary>
    /// 扫描时的采样: 在扫描范围外的一段位置, 以 Velocity 慢速经过并采样
    /// </summary>
    public class GSample
    {
        public bool Enable { get; set; }
        /// <summary>
        /// 采样段的宽度(脉冲)
        /// </summary>
        public int Range { get; set; } = 100;
        public uint Velocity { get; set; } = 500;
        int scanStart;
        int scanEnd;
        int doneCnt;

        public event SampleChangedEventHandler SampleChangedEvent;

        public void Init(int scanStart, int scanEnd)
        {
            this.scanStart = scanStart;
            this.scanEnd = scanEnd;
            doneCnt = 0;
        }

        /// <summary>
        /// 正向的采样段在扫描开始前, 反向的在扫描结束后
        /// </summary>
        public bool GetSampleRange(DIRECTION direction, out int start, out int end)
        {
            if (direction == DIRECTION.FORWARD)
            {
                // The forward window ends at scanStart, so scanStart 500 and Range 100 give
                // 400..500; the backward window runs from scanEnd + Range down to scanEnd.
                start = scanStart - Range;
                end = scanStart;
            }
            else
            {
                start = scanEnd + Range;
                end = scanEnd;
            }
            // False when sampling is disabled or the start would be negative, e.g. scanStart 50
            // gives -50.
            return Enable && start >= 0;
        }

        public void Do(DIRECTION direction)
        {
            doneCnt++;
            SampleChangedEvent?.Invoke(this);
        }

        public bool OK()
        {
            return !Enable || doneCnt > 0;
        }
    }
}
