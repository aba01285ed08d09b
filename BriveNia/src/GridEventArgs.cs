/*
 * Plain data carriers for grid and input-status events with no logic of their own, so the code
 * that raises or handles them gives each field its meaning. They cover four kinds of data: a
 * time-stamped input change with two 16-bit masks and two positions, a segment of grid values with
 * its start, direction and marker, a single AD sample with its time, position and input bits, and
 * one scan's positions split into range lists by one input bit's 0 and 1 states.
 */
using System;
using System.Collections.Generic;
using Misc;

namespace BriveNia
{
    /// <summary>
    /// 输入状态改变
    /// </summary>
    public class IStatusChangedEventArgs : EventArgs
    {
        public DateTime Time { get; set; }
        /// <summary>
        /// 改变了的输入位
        /// </summary>
        public ushort IChanged { get; set; }
        public ushort IStatus { get; set; }
        public int Position { get; set; }
        public int Position2 { get; set; }
    }

    /// <summary>
    /// 一段网格数据
    /// </summary>
    public class MiniGridEventArgs : EventArgs
    {
        public int grid_start;
        public DIRECTION direction;
        public int posOfGrid;
        public int[] buf;
        public int marker;
    }

    /// <summary>
    /// 高级AD数据
    /// </summary>
    public class TimeGridAdvEventArgs : EventArgs
    {
    }

    /// <summary>
    /// 一个AD采样，及其时间、位置、输入状态
    /// </summary>
    public class GridAdvUnit
    {
        public DateTime dt;
        public int ad;
        public int pos;
        public UInt16 istatus;
    }

    /// <summary>
    /// 一次扫描中，输入状态 istatus_no 为0 的范围 data_0， 为1 的范围 data_1
    /// </summary>
    public class GridIStatusEventArgs : EventArgs
    {
        public DIRECTION direction;
        public int istatus_no;
        public int marker;
        public int pos_start;
        public int pos_len;
        public List<Range> data_0;
        public List<Range> data_1;
    }

    /// <summary>
    /// 同步指令
    /// </summary>
    public class SyncOrder
    {
        public SyncOrderState State { get; set; }
    }
}
