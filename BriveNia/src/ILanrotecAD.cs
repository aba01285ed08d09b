/*
 * Contract for a networked AD and motion service that reports changes through
 * INotifyPropertyChanged. Get-only properties expose live readings such as time, position, speed,
 * AD value and input/output status. Settable properties hold parameters that the Set... methods
 * also take several at a time. Runto, Origin, Stop, Backward and Forward issue motion orders, and
 * the Sync... methods build a synchronized sequence. Events deliver time-based AD data, grid AD
 * data and input-status changes.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace BriveNia
{
    // LanrotecAD 通讯服务接口
    public interface ILanrotecAD : INotifyPropertyChanged
    {
        IPEndPoint LocalEP { get; set; }
        DateTime Now { get; }
        int Version { get; }
        int Position { get; }
        int Speed { get; }
        int AD { get; }
        int ADMax { get; }
        ushort IStatus { get; } // 输入状态 
        ushort OStatus { get; } // 输出状态

        void SetOutput(ushort mask, ushort enable);

        // 获取服务端最新参数
        void UpdateParam();

        // 设置系统参数
        void SetSysParam(ushort posOfGrid, MOTORTYPE motortype, ushort ratio01, ushort ratio02);

        MOTORTYPE MotorType { get; set; }
        ushort PosOfGrid { get; set; }
        ushort Ratio01 { get; set; }
        ushort Ratio02 { get; set; }

        short PosOffset { get; set; }
        UInt32 JogVelocity { get; set; }// 脉冲

        /// <summary>
        /// Its parameters follow the order of the Velocity, SVelocity, ATime, DTime, HVelocity1 and
        /// HVelocity2 properties below.
        /// </summary>
        void SetPosParam(UInt32 velocity, UInt32 sv, UInt32 atime, UInt32 dtime, UInt32 hspeed1, UInt32 hspeed2);
        // 速度
        void SetVelocity(UInt32 velocity);
        UInt32 Velocity { get; set; }  // 脉冲
        UInt32 SVelocity { get; set; }
        UInt32 ATime { get; set; }
        UInt32 DTime { get; set; }
        UInt32 HVelocity1 { get; set; }
        UInt32 HVelocity2 { get; set; }

        AREA_STATUS AreaStatus { get; }// 扫描区域状态
        AREA_ERR AreaRet { get; } // 扫描结果，错误输出
        Byte[] Code { get; }
        int Surplus { get; }
        Byte[] Access { get; }
        // 设置权限表
        void SetAccess(Byte[] access);
        // 清空数据区
        void InitArea();
        /// <summary>
        /// TimeGridEvent uses TimeGridEventHandler, while MiniGridEvent and GridEvent share
        /// MiniGridEventHandler, so one handler method can subscribe to both.
        /// </summary>
        event TimeGridEventHandler TimeGridEvent;
        event MiniGridEventHandler MiniGridEvent;
        event MiniGridEventHandler GridEvent;

        event IStatusChangedEventHandler IStatusChangedEvent; //状态改变事件通知

        // 运动控制
        void Runto(int to);
        void Origin();
        void Stop();
        void Backward();
        void Forward();

        DRIVE_MAN_ORDER DriveOrder { get; }
        DRIVE_MAN_STATUS DriveStatus { get; }
        int Marker { get; }

        int Pos1LCShift { get; set; }
        int Position2 { get; set; }
        int Speed2 { get; }
        void SetPos2Offset(int offset);
        float Pos2Comp { get; set; }

        void SetPos2At01(int pos2, Boolean immediately);

        // 同步运动
        void SyncBegin(int pos2);
        void SyncBegin();
        void SyncEnd();
        void SyncClear();
        void SyncPos2Clear();
        /// <summary>
        /// SyncRunAtLC, SyncOrigin, SyncRunTo, SyncRunToLC and SyncWait each take an int marker.
        /// </summary>
        void SyncRunAtLC(int pos2_begin, int pos2_end, int pos1lc, Boolean hasDataGrid, int marker);
        void SyncOrigin(int marker);
        void SyncRunTo(int pos1, UInt32 velocity, Boolean hasDataGrid, int marker);
        void SyncRunToLC(int pos1lc, UInt32 velocity, Boolean hasDataGrid, int marker);
        void SyncWait(int ms, int marker);
    }
}
