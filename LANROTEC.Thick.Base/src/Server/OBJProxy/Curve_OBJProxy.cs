/*
 * Exposes an ICurveService to remote clients as one JSON packet holding the correction way, the
 * flag and the curve list. Any PropertyChanged on the service, whichever property it names, queues
 * a push of that packet through PollModule. SetValue replaces all three values from a client
 * packet and then calls Apply.
 */
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using FObjBase;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.CURVE_OBJ_INTERFACE;
using Misc;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    /// <summary>
    /// 曲线对象代理
    /// </summary>
    public class Curve_OBJProxy : FObj
    {
        //主动推送编号
        private const int MARKNO_PUSH_CURVELIST = 1;

        public Curve_OBJProxy(int objsys_idx,UInt32 id,ICurveService CurveService)
            :base(objsys_idx)
        {
            this.ID =id;
            mCurveService = CurveService;
            mCurveService.PropertyChanged += mCurveService_PropertyChanged;
        }

        private void mCurveService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is not checked, so every change queues a full curve-list push
            // under the single mark number.
            PollModule.Current.Poll_JustOnce(() =>
            {
                GetValue(null, 0, MEMID_CURVELIST, out byte[] infodata);
                CurrObjSys.PushObjInfoEx(this, MEMID_CURVELIST, infodata);
            }
                , this, MARKNO_PUSH_CURVELIST);
        }

        #region 出来Curve的集合的改变
        private void Curves_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            PollModule.Current.Poll_JustOnce(() =>
            {
                GetValue(null, 0, MEMID_CURVELIST, out byte[] infodata);
                CurrObjSys.PushObjInfoEx(this, MEMID_CURVELIST, infodata);
            }
                , this, MARKNO_PUSH_CURVELIST);
        }
        #endregion

        public override void GetValue(IFConn from, UInt32 srcid, UInt16 memid, out byte[] infodata)
        {
            switch (memid)
            {
                case MEMID_CURVELIST:
                    {
                        // The packet is serialized right away, so the bytes reflect the curve list
                        // as it stands at this call.
                        var value = new Pack_CurveList
                        {
                            correctway = mCurveService.CorrectWay,
                            flag = mCurveService.Flag,
                            list = mCurveService.Curves,
                        };

                        var jsonStr = JsonConvert.SerializeObject(value);
                        infodata = jsonStr.StringToBytes(); 
                    }
                    break;
                default:
                    infodata = null;
                    break;
            }
        }

        public override void SetValue(IFConn from, UInt32 srcid, UInt16 memid, byte[] infodata)
        {
            switch (memid)
            {
                case MEMID_CURVELIST:
                    {
                        var jsonStr = infodata.BytesToString();
                        // Deserializing builds a new packet, so fields missing from the JSON take
                        // the packet's defaults and still overwrite the service. All three values
                        // are set before Apply runs.
                        var value = JsonConvert.DeserializeObject<Pack_CurveList>(jsonStr);

                        mCurveService.CorrectWay = value.correctway;
                        mCurveService.Flag = value.flag;
                        mCurveService.Curves = value.list;
                        mCurveService.Apply();
                    }
                    break;
            }
        }

        /// <summary>
        /// Service given to the constructor; both reads and writes go through it.
        /// </summary>
        ICurveService mCurveService;
    }
}
