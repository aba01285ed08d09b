/*
 * Keeps a local mirror of a remote job's progress state and the forward and backward data lists it
 * collected. On connect the client reads members 1 and 2 and subscribes to change reports on every
 * mask bit. Pushed reports go through PushInfo into the same PushGetValue path as the initial
 * reads. Member 1 updates Progress, DataOK and IsRunning, while member 2 replaces the grid
 * settings and both lists. Start and Stop only issue remote calls 1 and 2, and any state change
 * shows up later through these pushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Misc;
using FObjBase;

using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using LANROTEC.Thick.Base.IService;

using Newtonsoft.Json;
using AutoMapper;

using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace LANROTEC.Thick.Base.Client
{
    public class GageInfoServiceClient : FObjServiceClient, IGageInfoService, INotifyPropertyChanged
    {
        #region properties
        /// <summary>
        /// 进度
        /// </summary>
        protected int progress;

        /// <summary>
        /// 采集数据OK
        /// </summary>
        bool dataok = false;

        /// <summary>
        /// 一个栅距范围的采样点数
        /// </summary>
        int poslen = 9000;

        /// <summary>
        /// 采样栅距
        /// </summary>
        int posofgrid = 10;

        /// <summary>
        /// 正向相对角度数据
        /// </summary>
        List<int> forwdata = new List<int>();

        /// <summary>
        /// 反向相对角度数据
        /// </summary>
        List<int> backwdata = new List<int>();

        /// <summary>
        /// Updated from member 1 reports. The public setter changes only the local copy and sends
        /// nothing to the server.
        /// </summary>
        bool isRunning = false;
        #endregion

        #region function
        public GageInfoServiceClient(uint serviceId) : base(serviceId)
        {
        }

        public GageInfoServiceClient(uint serviceId, string connName) : base(serviceId, connName)
        {
        }

        public bool DataOK
        {
            get
            {
                return this.dataok;
            }
            set
            {
                if (this.dataok != value)
                {
                    this.dataok = value;
                    base.NotifyPropertyChanged();
                }
            }
        }

        public int PosLen
        {
            get => poslen;
            set
            {
                if (poslen == value) return;
                poslen = value;
                NotifyPropertyChanged();
            }
        }

        public int PosOfGrid
        {
            get
            {
                return this.posofgrid;
            }
            set
            {
                if (this.posofgrid != value)
                {
                    this.posofgrid = value;
                    base.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns the same list instance each time. PushGetValue clears and refills it in place,
        /// so holders of the reference see new contents but get no collection-change notification.
        /// </summary>
        public List<int> ForwData
        {
            get
            {
                return this.forwdata;
            }
        }

        public List<int> BackwData
        {
            get
            {
                return this.backwdata;
            }
        }

        public int Progress
        {
            get
            {
                return this.progress;
            }
            set
            {
                if (this.progress != value)
                {
                    this.progress = value;
                    base.NotifyPropertyChanged();
                }
            }
        }

        public bool IsRunning
        {
            get
            {
                return this.isRunning;
            }
            set
            {
                if (this.isRunning != value)
                {
                    this.isRunning = value;
                    base.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns true as soon as the call is issued, without waiting for any reply.
        /// </summary>
        public bool Start()
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)1, null);
            return true;
        }
        public void Stop()
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)2, null);
        }
        public override void ConnectNotify(IFConn from)
        {
            base.ConnectNotify(from);

            if(from.IsConnected)
            {
                CurrObjSys.GetValueEx(mConn, mServerID, ID, 1);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, 2);

                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, 0xFFFFFFFF, SENSE_CONFIG.CHANGE_REPORT);
            }
        }
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case 1:
                    {
                        GAGEINFO_OBJ_INTERFACE.Pack_State p = new GAGEINFO_OBJ_INTERFACE.Pack_State();
                        // A pack that fails to parse leaves every property unchanged.
                        if (!p.TryParse(infodata)) return;

                        Progress = p.progress;
                        DataOK = p.dataOk;
                        IsRunning = p.ing;
                    }
                    break;
                case 2:
                    {
                        GAGEINFO_OBJ_INTERFACE.Pack_Data p = new GAGEINFO_OBJ_INTERFACE.Pack_Data();
                        if (!p.TryParse(infodata)) return;

                        PosOfGrid = p.posOfGrid;
                        PosLen = p.posLen;

                        // Both lists are emptied even when the pack carries null data, so a null
                        // array leaves an empty list rather than stale samples.
                        ForwData.Clear();
                        if (p.forwData != null) ForwData.AddRange(p.forwData);

                        BackwData.Clear();
                        if (p.backwData != null) BackwData.AddRange(p.backwData);

                        // A single Data notification follows the refill of both lists because the
                        // lists raise nothing themselves. Listeners should reread ForwData and
                        // BackwData when it arrives.
                        base.NotifyPropertyChanged("Data");
                    }
                    break;
            }

        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // Info ids are treated as member ids, so pushed reports for members 1 and 2 update
            // state the same way as the initial reads.
            PushGetValue(from, srcid, infoid, infodata);
        }

        #endregion
    }
}
