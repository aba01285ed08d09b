/*
 * Keeps a history of applied heat arrays, each with its time, oldest first. Init sets the expected
 * channel count and clears the history. Add stores a copy only when the array length matches that
 * count, and drops the oldest entry once more than 100 are held.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.ZALBETO.Server
{
    /// <summary>
    /// 应用过的加热量, 最旧的在前; 撤销与重做在其中移动
    /// </summary>
    public class HeatChanged
    {
        public class HeatChangedItem
        {
            public DateTime Time;
            public int[] Heats;
        }

        const int Capacity = 100;

        public List<HeatChangedItem> mItem = new List<HeatChangedItem>();

        int channelCnt;

        /// <summary>
        /// 通道数改变, 记录清空
        /// </summary>
        public void Init(int channelCnt)
        {
            this.channelCnt = channelCnt;
            mItem.Clear();
        }

        public void Add(int[] heats)
        {
            if (heats.Length != channelCnt)
                return;
            mItem.Add(new HeatChangedItem() { Time = DateTime.Now, Heats = heats.ToArray() });
            if (mItem.Count > Capacity)
                mItem.RemoveAt(0);
        }
    }
}
