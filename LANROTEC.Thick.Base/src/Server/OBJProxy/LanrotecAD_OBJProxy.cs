/*
 * Exposes a LanrotecAD7 instance to object-system clients. Its parameters are a JSON packet on
 * member 0, and commands cover updating parameters, reading and setting access, and fetching grid
 * data. A change to any listed parameter property schedules a push of member 0, which GetValue
 * builds. Access info and grids are answered at once through a callback that replies to the
 * calling connection. A set-access request instead queues its callback and answers only after the
 * instance next reports an access-related property change. Grid replies carry both the raw AD
 * values and thicknesses converted through the injected AD2Thick handler.
 */
using Misc;
using LANROTEC.Thick.Base.Common;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.FLYAD_OBJ_INTERFACE;
using LANROTEC.Thick.Base.Server;
using BriveNia;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using FObjBase;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class LanrotecAD_OBJProxy : FObj
    {
        #region 内部变量

        private const int MARKNO_PUSH_PARAMS = 1;
        private const int MARKNO_PUSH_ACCESS = 2;

        LanrotecAD7 mLanrotecAD;
        /// <summary>
        /// Converts one raw AD value to an integer thickness; only GetGrid uses it.
        /// </summary>
        AD2ThickHandler AD2Thick;

        #endregion

        #region 外部接口

        public LanrotecAD_OBJProxy(int objsys_idx, uint id, LanrotecAD7 flyad, AD2ThickHandler AD2Thick)
            : base(objsys_idx)
        {
            this.ID = id;
            mLanrotecAD = flyad;
            this.AD2Thick = AD2Thick;

            mLanrotecAD.PropertyChanged += mLanrotecAD_PropertyChanged;
        }

        #endregion

        #region 实现

        /// <summary>
        /// Static and shared by all instances; names must match LanrotecAD7 property names exactly,
        /// and changes to other properties do not push parameters.
        /// </summary>
        static string[] propertyname_params = new string[] 
        {     
            "LocalEP",
            "HasCRC",
            "GridSmooth",
            "IsCalSpeed",   
            "PosOfGrid",
            "PosLen",
            "MotorType",
            "Ratio01",
            "Ratio02",
            "PosOffset",
            "JogVelocity",
        };
        void mLanrotecAD_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (propertyname_params.Contains(e.PropertyName))
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] data;
                    GetValue(null, 0, 0, out data);
                    CurrObjSys.PushObjInfoEx(this, 0, data);
                }, this, MARKNO_PUSH_PARAMS);
            }
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            infodata = null;

            switch (memid)
            {
                case 0:
                    {
                        var pack = new Pack_Params()
                        {
                            ep = mLanrotecAD.LocalEP.ToString(),
                            hasCRC = mLanrotecAD.HasCRC,
                            gridsmooth = mLanrotecAD.GridSmooth,
                            IsCalSpeed = mLanrotecAD.IsCalSpeed,
                            posofgrid = mLanrotecAD.PosOfGrid,
                            motortype = mLanrotecAD.MotorType,
                            poslen = mLanrotecAD.PosLen,
                            ratio01 = mLanrotecAD.Ratio01,
                            ratio02 = mLanrotecAD.Ratio02,
                            posoffset = mLanrotecAD.PosOffset,
                            jogvelocity = mLanrotecAD.JogVelocity,
                        };

                        string json = JsonConvert.SerializeObject(pack);
                        infodata = json.StringToBytes();
                    }
                    break;
                default:
                    infodata = null;
                    break;
            }
        }

        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case 0:
                    {
                        string json = infodata.BytesToString();
                        var pack = JsonConvert.DeserializeObject<Pack_Params>(json);

                        mLanrotecAD.HasCRC = pack.hasCRC;
                        mLanrotecAD.GridSmooth = pack.gridsmooth;
                        mLanrotecAD.IsCalSpeed = pack.IsCalSpeed;
                        IPEndPoint ep = pack.ep.ToIPEndPoint();
                        // Connect runs only when the client sent a different endpoint, so writing
                        // back unchanged parameters does not reconnect.
                        if (!mLanrotecAD.LocalEP.Equals(ep))
                            mLanrotecAD.Connect(ep);

                        mLanrotecAD.PosOffset = pack.posoffset;
                        mLanrotecAD.JogVelocity = pack.jogvelocity;

                        mLanrotecAD.PosOfGrid = pack.posofgrid;
                        mLanrotecAD.MotorType = pack.motortype;
                        mLanrotecAD.Ratio01 = pack.ratio01;
                        mLanrotecAD.Ratio02 = pack.ratio02;
                    }
                    break;
            }
        }

        void gn(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AreaStatus"
                            || e.PropertyName == "Code"
                            || e.PropertyName == "Surplus"
                            || e.PropertyName == "Access"
                            || e.PropertyName == "AreaRet"
                            )
            {
                PollModule.Current.Poll_JustOnce(go, this, MARKNO_PUSH_ACCESS);
            }
        }

        void go()
        {
            // Unsubscribes first, so later access changes do not run go again until another
            // SetAccess subscribes the handler.
            mLanrotecAD.PropertyChanged -= mLanrotecAD_PropertyChangedHandler;
               
            // One snapshot is built and handed to every waiting callback; for example, two
            // SetAccess requests queued before the change both receive the same AccessInfo.
            var info = new AccessInfo()
            {
                status = mLanrotecAD.AreaStatus,
                ret = mLanrotecAD.AreaRet,
                surplus = (ushort)mLanrotecAD.Surplus,
                code = mLanrotecAD.Code,
                access = mLanrotecAD.Access,
            };
            for (int i = 0; i < setAccessRetList.Count; i++)
                setAccessRetList[i].AsyncDelegate(setAccessRetList[i].AsyncState, info);
            // The list is cleared after the loop, so each queued request is answered exactly once.
            setAccessRetList.Clear();
            
        }

        /// <summary>
        /// Each reply is pushed back to the requesting connection using the from, srcid and magic
        /// captured in a ConnContext, with the function id echoed; ids other than 8 to 11 are
        /// ignored.
        /// </summary>
        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case 11:
                    {
                        mLanrotecAD.UpdateParam();
                    }
                    break;
                case 8:
                    {
                        // Answered synchronously, so the reply is pushed before CallFunction
                        // returns.
                        GetAccessInfo((AsyncState, retdata) =>
                        {
                            var ctx = AsyncState as ConnContext;
                            var json = JsonConvert.SerializeObject(retdata);
                            CurrObjSys.PushCallFunctionEx(ctx.from, ctx.srcid, ID, ctx.magic, 8, json.StringToBytes());
                        }, new ConnContext(from, srcid, magic));
                    }
                    break;
                case 9:
                    {
                        string json = infodata.BytesToString();
                        var pack = JsonConvert.DeserializeObject<Pack_SetAccessRequest>(json);

                        // The reply is deferred: SetAccess only queues this callback, and go sends
                        // the reply after an access-related property change.
                        SetAccess(pack.data, (AsyncState, retdata) =>
                        {
                            var ctx = AsyncState as ConnContext;
                            var json1 = JsonConvert.SerializeObject(retdata);
                            CurrObjSys.PushCallFunctionEx(ctx.from, ctx.srcid, ID, ctx.magic, 9, json1.StringToBytes());
                        }, new ConnContext(from, srcid, magic));
                    }
                    break;
                case 10:
                    {
                        string json = infodata.BytesToString();
                        var pack = JsonConvert.DeserializeObject<Pack_GetGridRequest>(json);

                        // Answered synchronously with the grid for the requested direction.
                        GetGrid(pack.direction, (AsyncState, retdata) =>
                        {
                            var json1 = JsonConvert.SerializeObject(retdata);
                            var ctx = AsyncState as ConnContext;
                            CurrObjSys.PushCallFunctionEx(ctx.from, ctx.srcid, ID, ctx.magic, 10, json1.StringToBytes());
                        }, new ConnContext(from, srcid, magic));
                    }
                    break;
            }
        }

        private void GetAccessInfo(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            var info = new AccessInfo()
            {
                status = mLanrotecAD.AreaStatus,
                ret = mLanrotecAD.AreaRet,
                surplus = (ushort)mLanrotecAD.Surplus,
                code = mLanrotecAD.Code,
                access = mLanrotecAD.Access,
            };

            AsyncDelegate(AsyncState, info);
        }

        /// <summary>
        /// Callbacks waiting for the result of SetAccess; go drains and clears this list.
        /// </summary>
        List<AsyncDelegateObj> setAccessRetList = new List<AsyncDelegateObj>();
        /// <summary>
        /// Pairs a reply callback with the ConnContext it must be called with.
        /// </summary>
        private class AsyncDelegateObj
        {
            public AsyncCBHandler AsyncDelegate;
            public object AsyncState;
        }
        /// <summary>
        /// Created lazily on the first SetAccess and then reused, so that go and SetAccess can
        /// remove the same delegate instance.
        /// </summary>
        PropertyChangedEventHandler mLanrotecAD_PropertyChangedHandler = null;
        void SetAccess(byte[] access, AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            // The access bytes are handed to LanrotecAD7 before the callback is queued; the result
            // is read later from its properties in go.
            mLanrotecAD.SetAccess(access);
            setAccessRetList.Add(new AsyncDelegateObj()
                {
                    AsyncDelegate = AsyncDelegate,
                    AsyncState = AsyncState
                });

            if (mLanrotecAD_PropertyChangedHandler == null)
            {
                mLanrotecAD_PropertyChangedHandler = (object sender, PropertyChangedEventArgs e) =>
                {
                    if (e.PropertyName == "AreaStatus"
                        || e.PropertyName == "Code"
                        || e.PropertyName == "Surplus"
                        || e.PropertyName == "Access"
                        || e.PropertyName == "AreaRet"
                        )
                    {
                        // Schedules go under the access mark instead of running it inside the
                        // event.
                        PollModule.Current.Poll_JustOnce(go, this, MARKNO_PUSH_ACCESS);
                    }
                };
            }
            // Subscribed once, however many requests overlap; go removes it.
            mLanrotecAD.PropertyChanged -= mLanrotecAD_PropertyChangedHandler;
            mLanrotecAD.PropertyChanged += mLanrotecAD_PropertyChangedHandler;
        }

        void GetGrid(Misc.DIRECTION direction, AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            int[] data;
            mLanrotecAD.GetGrid(direction, out data);

            double[] thick = null;
            // When GetGrid returns no data, both data and thick are null in the reply.
            if (data != null)
            {
                // Each AD value is converted, then divided by 100 and rounded to two decimals; for
                // example, if AD2Thick returns 1234, the thickness is 12.34. Values that fail
                // ISVALIDATA become NaN.
                thick = data.Select(ad =>
                {
                    int v = AD2Thick(ad);
                    if (MyBase.ISVALIDATA(v))
                        return Math.Round(v / 100.0, 2);
                    else
                        return double.NaN;
                }).ToArray();
            }

            var info = new GridInfo()
            {
                direction = direction,
                data = data,
                thick = thick,
            };
            // The raw AD values are sent alongside the converted thicknesses.
            AsyncDelegate(AsyncState, info);
        }

        #endregion
    }

}
