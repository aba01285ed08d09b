/*
 * Declares the extended controller-client contract, with settable properties, motion and output
 * commands, grid-reading methods and events, plus the delegate signatures and enums for sync
 * status, sync-order state and motor type. It holds no logic of its own. Through
 * INotifyPropertyChanged, implementers can report property changes.
 */
using System.Collections.Generic;
using Misc;
using NLog;

namespace BriveNia
{
    public interface ILanrotecADClientAdv : ILanrotecADClient, ILanrotecAD, System.ComponentModel.INotifyPropertyChanged
    {
        bool IsCalSpeed { get; set; }
        CorrectADsHandler CorrectADs { get; set; }

        int GridSmooth { get; set; }
        double Speed1Scale { get; }
        int PosLen { get; set; }

        void RuntoMin();
        void RuntoMax();
        void SetOutputBit(int index, bool is1);
        void GetGrid(Misc.DIRECTION direction, int grid_start, int grid_len, out int[] dat);
        void GetGrid(Misc.DIRECTION direction, out int[] dat);
        /// <summary>
        /// The lag arrives as an argument, separate from the ADLag property.
        /// </summary>
        void ToGrid(IEnumerable<GridAdvUnit> gridAdvUnits, out int[] dat, int adLag);
        bool IsFinish { get; }
        int ADLag { get; set; }

        /// <summary>
        /// 归一化粗动步时间的ad采样
        /// </summary>
        event TimeGridAdvEventHandler TimeGridAdvEvent;

        /// <summary>
        /// Handlers are registered per input-status number, so removal needs both that number and
        /// the same delegate.
        /// </summary>
        void GridIStatusEventAdd(int istatus_no, GridIStatusEventHander func);
        void GridIStatusEventDel(int istatus_no, GridIStatusEventHander func);
    }

    public delegate void IStatusChangedEventHandler(object sender, IStatusChangedEventArgs e);

    public delegate void MiniGridEventHandler(object sender, MiniGridEventArgs e);

    public delegate void TimeGridAdvEventHandler(object sender, TimeGridAdvEventArgs e);

    public delegate void TimeGridEventHandler(object sender, TimeGridEventArgs e);

    /// <summary>
    /// Values run 0 to 6 in order, then SYNCST_YES is fixed at 10, so 7 to 9 have no name.
    /// </summary>
    public enum SYNC_STATUS
    {
        /// <summary>
        /// 未处理任何同步
        /// </summary>
        SYNCST_NO = 0,

        /// <summary>
        /// 写张
        /// </summary>
        SYNCST_PENDING1,

        /// <summary>
        /// 同步输出
        /// </summary>
        SYNCST_PENDING2,

        /// <summary>
        /// 写弛
        /// </summary>
        SYNCST_PENDING3,

        /// <summary>
        /// 同步输出结束
        /// </summary>
        SYNCST_TEMP_OUT,

        /// <summary>
        /// 等待进入PENDING态
        /// </summary>
        SYNCST_WAIT_TO_PENDING,

        /// <summary>
        /// 等待恢复
        /// </summary>
        SYNCST_RESUME,

        /// <summary>
        /// 已处理同步
        /// </summary>
        SYNCST_YES = 10
    }

    public enum SyncOrderState
    {
        Waiting = 0,
        Doing = 1,
        Finish = 2
    }

    /// <summary>
    /// NULL comes first, so default(MOTORTYPE) is NULL.
    /// </summary>
    public enum MOTORTYPE
    {
        NULL,
        VF0,
        SERVO,
        MT4501
    }
}
