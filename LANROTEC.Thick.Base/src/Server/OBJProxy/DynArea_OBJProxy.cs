/*
 * Publishes the live values of a DynArea to remote clients as JSON packets. The PropertyChanged
 * handler sorts each changed property into a group. Each group queues, through PollModule, a push
 * of its own member id under its own mark number, and GetValue builds the packet for a member id
 * from the current DynArea values. The trigger lists and the packet contents are kept separately:
 * a property is sent only if GetValue packs it, and its change causes a push only if the handler
 * lists it. Only GetValue is overridden here.
 */
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using FObjBase;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.DYNAREA_OBJ_INTERFACE;
using Misc;
using static Misc.Converter;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    /// <summary>
    /// 动态量对象代理
    /// </summary>
    public class DynArea_OBJProxy : FObj
    {
        #region 常量定义
        //主动推送编号
        private const int MARKNO_PUSH_SCANINFO = 1;
        /// <summary>
        /// Each packet kind has a distinct mark number, so a queued push of one packet does not
        /// stand in for another.
        /// </summary>
        private const int MARKNO_PUSH_ADPOS = 2;
        private const int MARKNO_PUSH_IO = 3;
        private const int MARKNO_PUSH_SYSTEM = 4;
        private const int MARKNO_PUSH_PROFILE = 5;
        private const int MARKNO_PUSH_BOLTMAP = 6;
        private const int MARKNO_PUSH_CONTROLLER_STATE = 7;
        private const int MARKNO_PUSH_POSITION2 = 8;
        #endregion

        /// <summary>
        /// DynArea given to the constructor; every packet reads from it at the moment GetValue
        /// runs.
        /// </summary>
        private DynArea mDynArea;

        public DynArea_OBJProxy(int objsys_idx, UInt32 id, DynArea dynarea)
            :base(objsys_idx)
        {
            this.ID = id;
            mDynArea = dynarea;
            mDynArea.PropertyChanged += mDynArea_PropertyChanged;
        }

        #region 原始AD改变
        private void OrgAD_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //如果先刷新了滤波后的AD，又刷新了原始AD，则不会触发
            if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    GetValue(null, 0, MEMID_GETSCANINFO, out byte[] infodata);
                    CurrObjSys.PushObjInfoEx(this, MEMID_GETSCANINFO, infodata);
                }
                    , this, MARKNO_PUSH_SCANINFO);
            }
        }
        #endregion
        private void mDynArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Groups are tested in order with else-if, so a name belongs to the first group that
            // lists it, and names listed in no group trigger nothing.
            if (e.PropertyName == nameof(DynArea.Thick)
                || e.PropertyName == nameof(DynArea.Position)
                || e.PropertyName == nameof(DynArea.BoltIndex)
                || e.PropertyName == nameof(DynArea.BoltNo)
                || e.PropertyName == nameof(DynArea.AD))
            {
                // Thick, Position, bolt and AD changes push the AD/position packet, and the queued
                // task reads all four values together when it runs.
                PollModule.Current.Poll_JustOnce(() =>
                {
                    GetValue(null, 0, MEMID_GETADPOS, out byte[] infodata);
                    CurrObjSys.PushObjInfoEx(this, MEMID_GETADPOS, infodata);
                }
                    , this, MARKNO_PUSH_ADPOS);
            }
            else if (e.PropertyName == nameof(DynArea.TempState)
                || e.PropertyName == nameof(DynArea.Mix)
                || e.PropertyName == nameof(DynArea.DataValid)
                || e.PropertyName == nameof(DynArea.Direction)
                || e.PropertyName == nameof(DynArea.Width)
                || e.PropertyName == nameof(DynArea.FilmVelocity)
                || e.PropertyName == nameof(DynArea.FilmPosition)
                || e.PropertyName == nameof(DynArea.Velocity))
            {
                // Scan-state changes push scan info. SampleAD is packed but is not a trigger, so
                // its new values reach clients only along with other scan-state changes.
                PollModule.Current.Poll_JustOnce(() =>
                {
                    GetValue(null, 0, MEMID_GETSCANINFO, out byte[] infodata);
                    CurrObjSys.PushObjInfoEx(this, MEMID_GETSCANINFO, infodata);
                }
                    , this, MARKNO_PUSH_SCANINFO);
            }
            else if (e.PropertyName == nameof(DynArea.IStatus)
                || e.PropertyName == nameof(DynArea.OStatus))
            {
                // Input or output status changes push the I/O packet, which carries both values.
                PollModule.Current.Poll_JustOnce(() =>
                {
                    GetValue(null, 0, MEMID_GETIO, out byte[] infodata);
                    CurrObjSys.PushObjInfoEx(this, MEMID_GETIO, infodata);
                }
                    , this, MARKNO_PUSH_IO);
            }
            else if (e.PropertyName == nameof(DynArea.FLYADIsConnect)
                || e.PropertyName == nameof(DynArea.SecuteLock)
                || e.PropertyName == nameof(DynArea.Version)
                || e.PropertyName == nameof(DynArea.Hrs)
                || e.PropertyName == nameof(DynArea.GageType))
            {
                // Connection, lock, version, run-hour and gauge-type changes push the system
                // packet, which carries FLYADIsConnect, SecuteLock and Hrs.
                PollModule.Current.Poll_JustOnce(() =>
                {
                    GetValue(null, 0, MEMID_GETSYSTEM, out byte[] infodata);
                    CurrObjSys.PushObjInfoEx(this, MEMID_GETSYSTEM, infodata);
                }
                    , this, MARKNO_PUSH_SYSTEM);
            }
            else if (e.PropertyName == nameof(DynArea.ProductName)
                || e.PropertyName == nameof(DynArea.Target)
                || e.PropertyName == nameof(DynArea.Alarm)
                || e.PropertyName == nameof(DynArea.Comp)
                || e.PropertyName == nameof(DynArea.Shift)
                || e.PropertyName == nameof(DynArea.DataBoltNoBegin)
                || e.PropertyName == nameof(DynArea.DataBoltNoEnd)
                || e.PropertyName == nameof(DynArea.ScanBoltNoBegin)
                || e.PropertyName == nameof(DynArea.ScanBoltNoEnd))
            {
                // Product and bolt-range settings push the profile packet, whose nine fields match
                // these nine triggers.
                PollModule.Current.Poll_JustOnce(() =>
                {
                    GetValue(null, 0, MEMID_GETPROFILE, out byte[] infodata);
                    CurrObjSys.PushObjInfoEx(this, MEMID_GETPROFILE, infodata);
                }
                    , this, MARKNO_PUSH_PROFILE);
            }
            else if (e.PropertyName == nameof(DynArea.NBolts)
                || e.PropertyName == nameof(DynArea.FirstBoltNo))
            {
                // NBolts and FirstBoltNo are sent together as one bolt-map packet.
                PollModule.Current.Poll_JustOnce(() =>
                {
                    GetValue(null, 0, MEMID_GETBOLTMAP, out byte[] infodata);
                    CurrObjSys.PushObjInfoEx(this, MEMID_GETBOLTMAP, infodata);
                }
                    , this, MARKNO_PUSH_BOLTMAP);
            }
            else if (e.PropertyName == nameof(DynArea.ControllerState)
                || e.PropertyName == nameof(DynArea.AutoScanCounter))
            {
                // ControllerState and AutoScanCounter share one push and one packet.
                PollModule.Current.Poll_JustOnce(() =>
                {
                    GetValue(null, 0, MEMID_GETCONTROLLERSTATE, out byte[] infodata);
                    CurrObjSys.PushObjInfoEx(this, MEMID_GETCONTROLLERSTATE, infodata);
                }
                    , this, MARKNO_PUSH_CONTROLLER_STATE);
            }
            else if (e.PropertyName == nameof(DynArea.Position2))
            {
                // Position2 has its own packet, so its changes do not resend the AD/position data.
                PollModule.Current.Poll_JustOnce(() =>
                {
                    GetValue(null, 0, MEMID_POSITION2, out byte[] infodata);
                    CurrObjSys.PushObjInfoEx(this, MEMID_POSITION2, infodata);
                }
                    , this, MARKNO_PUSH_POSITION2);
            }
        }


        public override void GetValue(IFConn from, UInt32 srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                // Serves both the pushes queued above and direct reads by member id. Every case
                // builds a new packet from the current values, serializes it to JSON and converts
                // it to bytes.
                case MEMID_GETADPOS:
                    {
                        var packParams = new Pack_GetADPos
                        {
                            AD = mDynArea.AD,
                            Thick = mDynArea.Thick,
                            Position = mDynArea.Position,
                            BoltIndex = mDynArea.BoltIndex,
                        };
                        var jsonStr = JsonConvert.SerializeObject(packParams);
                        infodata = jsonStr.StringToBytes();
                    }
                    break;
                // Scan info carries SampleAD in addition to the direction, validity, width,
                // velocity and film position values.
                case MEMID_GETSCANINFO:
                    {
                        var packParams = new Pack_GetScanInfo
                        {
                            Direction = mDynArea.Direction,
                            DataValid = mDynArea.DataValid,
                            Width = mDynArea.Width,
                            FilmVelocity = mDynArea.FilmVelocity,
                            FilmPosition = mDynArea.FilmPosition,
                            Velocity = mDynArea.Velocity,
                            SampleAD = mDynArea.SampleAD,
                        };
                        var jsonStr = JsonConvert.SerializeObject(packParams);
                        infodata = jsonStr.StringToBytes();
                    }
                    break;
                // Profile packet: product name, Target, Alarm, Comp, Shift and the data and scan
                // bolt ranges.
                case MEMID_GETPROFILE:
                    {
                        var packParams = new Pack_GetProfile
                        {
                            ProductName = mDynArea.ProductName,
                            Target = mDynArea.Target,
                            Alarm = mDynArea.Alarm,
                            DataBoltNoBegin = mDynArea.DataBoltNoBegin,
                            DataBoltNoEnd = mDynArea.DataBoltNoEnd,
                            ScanBoltNoBegin = mDynArea.ScanBoltNoBegin,
                            ScanBoltNoEnd = mDynArea.ScanBoltNoEnd,
                            Comp = mDynArea.Comp,
                            Shift = mDynArea.Shift,
                        };
                        var jsonStr = JsonConvert.SerializeObject(packParams);
                        infodata = jsonStr.StringToBytes();
                    }
                    break;
                // Bolt-map packet with NBolts and FirstBoltNo.
                case MEMID_GETBOLTMAP:
                    {
                        var packParams = new Pack_GetBoltmap
                        {
                            NBolts = mDynArea.NBolts,
                            FirstBoltNo = mDynArea.FirstBoltNo
                        };
                        var jsonStr = JsonConvert.SerializeObject(packParams);
                        infodata = jsonStr.StringToBytes();
                    }
                    break;
                // I/O packet with IStatus and OStatus.
                case MEMID_GETIO:
                    {
                        var packParams = new Pack_GetIO
                        {
                            IStatus = mDynArea.IStatus,
                            OStatus = mDynArea.OStatus
                        };
                        var jsonStr = JsonConvert.SerializeObject(packParams);
                        infodata = jsonStr.StringToBytes();
                    }
                    break;
                // Controller packet with ControllerState and AutoScanCounter.
                case MEMID_GETCONTROLLERSTATE:
                    {
                        var packParams = new Pack_GetControllerState
                        {
                            ControllerState = mDynArea.ControllerState,
                            AutoScanCounter = mDynArea.AutoScanCounter,
                        };
                        var jsonStr = JsonConvert.SerializeObject(packParams);
                        infodata = jsonStr.StringToBytes();
                    }
                    break;
                // System packet with FLYADIsConnect, SecuteLock and Hrs only.
                case MEMID_GETSYSTEM:
                    {
                        var packParams = new Pack_GetSystem
                        {
                            FLYADIsConnect = mDynArea.FLYADIsConnect,
                            SecuteLock = mDynArea.SecuteLock,
                            Hrs = mDynArea.Hrs,
                        };
                        var jsonStr = JsonConvert.SerializeObject(packParams);
                        infodata = jsonStr.StringToBytes();
                    }
                    break;
                // Position2 is packed alone.
                case MEMID_POSITION2:
                    {
                        var packParams = new Pack_Position2
                        {
                            Position2 = mDynArea.Position2
                        };
                        var jsonStr = JsonConvert.SerializeObject(packParams);
                        infodata = jsonStr.StringToBytes();
                    }
                    break;
                // Unknown member ids yield null bytes.
                default:
                    infodata = null;
                    break;
            }
        }
    }
}
