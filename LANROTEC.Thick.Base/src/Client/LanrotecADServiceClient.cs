/*
 * Mirrors the parameters of a remote service and forwards requests to it. On connect the client
 * reads member 0 and subscribes to change reports on mask bit 0. That member's JSON is
 * deserialized into Pack_Params and copied field by field into the properties, which raise
 * PropertyChanged only on real changes. Apply does the reverse: it builds a Pack_Params from the
 * properties and writes it as member 0. Access and grid queries are asynchronous remote calls.
 * Their replies come back through PushCallFunction, which picks the result type from the function
 * id and passes it, with the caller's state, to the supplied callback.
 */
using BriveNia;
using System;
using System.Linq;
using System.Net;
using Misc;
using FObjBase;

using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.OBJ_INTERFACE;

using Newtonsoft.Json;
using AutoMapper;

using System.Runtime.CompilerServices;
using System.ComponentModel;
using LANROTEC.Thick.Base.IService;

namespace LANROTEC.Thick.Base.Client
{
    public class LanrotecADServiceClient : FObjServiceClient, ILanrotecADService, INotifyPropertyChanged
    {
        #region fileds
        int gridsmooth = 0;
        #endregion

        #region properties
        /// <summary>
        /// Default endpoint used until member 0 arrives, when PushGetValue replaces it with the
        /// endpoint parsed from the server's text.
        /// </summary>
        System.Net.IPEndPoint ep = new System.Net.IPEndPoint(IPAddress.Parse("192.168.251.10"), 20006);
        public System.Net.IPEndPoint EP { get => ep; 
            set
            {
                // Object.Equals compares endpoints by value and handles null, so assigning an
                // equal but new IPEndPoint instance raises no notification.
                if (Object.Equals(ep, value)) return;
                ep = value;
                NotifyPropertyChanged();
            }
        }
        
        bool hasCRC;
        public bool HasCRC
        {
            get => hasCRC;
            set
            {
                if (hasCRC == value) return;
                hasCRC = value;
                NotifyPropertyChanged();
            }
        }
        
        public int GridSmooth
        {
            get => gridsmooth;
            set
            {
                if (gridsmooth == value) return;
                // Negative values are clamped to 0 before storing. For example, setting -3 while
                // the value is already 0 passes the first check and becomes 0, and the second
                // check then suppresses the notification.
                if (value < 0) value = 0;
                if(gridsmooth!=value)
                {
                    gridsmooth = value;
                    NotifyPropertyChanged();
                }
            }
        } 

        bool isCalSpeed;
        public bool IsCalSpeed
        {
            get => isCalSpeed;
            set
            {
                if (isCalSpeed == value) return;
                isCalSpeed = value;
                NotifyPropertyChanged();
            }
        }

        int posLen;
        public int PosLen
        {
            get => posLen;
            set
            {
                if (posLen == value) return;
                posLen = value;
                NotifyPropertyChanged();
            }
        }
        MOTORTYPE motorType;
        public MOTORTYPE MotorType
        {
            get => motorType;
            set
            {
                if (motorType == value) return;
                motorType = value;
                NotifyPropertyChanged();
            }
        }

        int posOfGrid;
        public int PosOfGrid
        {
            get => posOfGrid;
            set
            {
                if (posOfGrid == value) return;
                posOfGrid = value;
                NotifyPropertyChanged();
            }
        }
        ushort ratio01;
        public ushort Ratio01
        {
            get => ratio01;
            set
            {
                if (ratio01 == value) return;
                ratio01 = value;
                NotifyPropertyChanged();
            }
        }
        ushort ratio02;
        public ushort Ratio02
        {
            get => ratio02;
            set
            {
                if (ratio02 == value) return;
                ratio02 = value;
                NotifyPropertyChanged();
            }
        }
        short posOffset;
        public short PosOffset
        {
            get => posOffset;
            set
            {
                if (posOffset == value) return;
                posOffset = value;
                NotifyPropertyChanged();
            }
        }
        uint jogVelocity;
        public uint JogVelocity
        {
            get => jogVelocity;
            set
            {
                if (jogVelocity == value) return;
                jogVelocity = value;
                NotifyPropertyChanged();
            }
        }
        #endregion

        #region function
        public LanrotecADServiceClient(uint serviceId) : base(serviceId)
        {
        }

        public LanrotecADServiceClient(uint serviceId, string connName) : base(serviceId, connName)
        {
        }

        public void Apply()
        {
            // Each field is copied by hand, so a new parameter must be added both here and in
            // PushGetValue. The endpoint goes out as its ToString text. PosOfGrid is cast to
            // ushort with no range check, so 70000 would be sent as 4464.
            var p = new FLYAD_OBJ_INTERFACE.Pack_Params
            {
                ep = this.EP.ToString(),
                posofgrid = (ushort)this.PosOfGrid,
                motortype = this.MotorType,
                poslen = this.PosLen,
                ratio01 = this.Ratio01,
                ratio02 = this.Ratio02,
                posoffset = this.PosOffset,
                jogvelocity = this.JogVelocity,

                hasCRC = this.HasCRC,
                gridsmooth = this.GridSmooth,
                IsCalSpeed = this.IsCalSpeed
            };

            var t = JsonConvert.SerializeObject(p);
            CurrObjSys.SetValueEx(mConn, mServerID, ID, 0, Converter.StringToBytes(t));
        }

        public void GetAccessInfo(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            // Function 8 takes no argument. PushCallFunction decodes its reply as AccessInfo and
            // passes it to AsyncDelegate together with AsyncState.
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)8, null, AsyncDelegate, AsyncState);
        }
        public void SetAccess(byte[] access,AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            // The raw bytes are wrapped in a request pack and sent as JSON to function 9, whose
            // reply is also decoded as AccessInfo.
            var t = new FLYAD_OBJ_INTERFACE.Pack_SetAccessRequest
            {
                data = access
            };

            var tt = JsonConvert.SerializeObject(t);
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)9, Converter.StringToBytes(tt), AsyncDelegate, AsyncState);
        }
        public void GetGrid(Misc.DIRECTION direction,AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            // The direction is wrapped in a request pack for function 10, and the reply is decoded
            // as GridInfo.
            var p = new FLYAD_OBJ_INTERFACE.Pack_GetGridRequest
            {
                direction=direction
            };

            var t = JsonConvert.SerializeObject(p);
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID,(ushort)10, Converter.StringToBytes(t), AsyncDelegate, AsyncState);
        }
        /// <summary>
        /// 隔行取数更新
        /// </summary>
        public void UpdateParam()
        {
            // PushCallFunction has no case for function 11, so any reply to this call is ignored.
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)11, null);
        }
        public override void ConnectNotify(IFConn from)
        {
            base.ConnectNotify(from);

            if (from.IsConnected)
            {
                // Member 0 is re-read on each connect so the properties match the server, and
                // change reports are enabled for mask bit 0 only.
                CurrObjSys.GetValueEx(mConn, mServerID, ID, 0);

                uint senseSign;
                senseSign = MyBase.BIT(0);
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, senseSign, SENSE_CONFIG.CHANGE_REPORT);
            }
        }

        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case 0:
                    {
                        var t = Converter.BytesToString(infodata);
                        var p = JsonConvert.DeserializeObject<FLYAD_OBJ_INTERFACE.Pack_Params>(t);

                        // Values go through the property setters, so each changed field raises its
                        // own notification. An incoming negative gridsmooth is clamped to 0, the
                        // same as a local assignment.
                        this.EP = Misc.StringConverter.ToIPEndPoint(p.ep);
                        this.PosOffset = p.posoffset;
                        this.JogVelocity = p.jogvelocity;
                        this.PosLen = p.poslen;
                        this.PosOfGrid = p.posofgrid;
                        this.MotorType = p.motortype;
                        this.Ratio01 = p.ratio01;
                        this.Ratio02 = p.ratio02;
                        this.HasCRC = p.hasCRC;
                        this.GridSmooth = p.gridsmooth;
                        this.IsCalSpeed = p.IsCalSpeed;
                    }
                    break;

            }

        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // Change reports carry member ids, so forwarding them to PushGetValue keeps the
            // properties in step with the server.
            PushGetValue(from, srcid, infoid, infodata);
        }
        /// <param name="AsyncDelegate">回调函数</param>
        /// <param name="AsyncState">回调函数中使用的参数</param>
        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate,object AsyncState)
        {
            // The caller of the matching request supplies the callback, and the function id sets
            // the result type: 8 and 9 yield AccessInfo and 10 yields GridInfo. Other ids are
            // ignored.
            switch(funcid)
            {
                case 8:
                    {
                        var t = Converter.BytesToString(retdata);
                        var r = JsonConvert.DeserializeObject<AccessInfo>(t);
                        
                        ((AsyncCBHandler)AsyncDelegate).Invoke(AsyncState, r);
                    }                  
                    break;
                case 9:
                    {
                        var t = Converter.BytesToString(retdata);
                        var r = JsonConvert.DeserializeObject<AccessInfo>(t);
                        ((AsyncCBHandler)AsyncDelegate).Invoke(AsyncState, r);
                    }
                    break;
                case 10:
                    {
                        var t = Converter.BytesToString(retdata);
                        var r = JsonConvert.DeserializeObject<GridInfo>(t);
                        ((AsyncCBHandler)AsyncDelegate).Invoke(AsyncState, r);
                    }
                    break;
            }
        }
        #endregion
    }
}
