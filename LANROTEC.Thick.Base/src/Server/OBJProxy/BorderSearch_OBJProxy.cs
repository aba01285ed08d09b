/*
 * Exposes an IBorderSearchService to remote clients through the FObj object system as JSON
 * packets. Clients read parameters or state with GetValue, write parameters with SetValue, and
 * request a view with CallFunction, whose answer is pushed back later. The constructor subscribes
 * to the service's PropertyChanged event. Changes to names in either of the two lists below queue
 * a push of the matching packet through PollModule instead of sending it at once.
 */
using LANROTEC.Thick.Base.IService;
using FObjBase;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using Misc;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    /// <summary>
    /// 边界搜索代理的远端对象实现
    /// </summary>
    public class BorderSearch_OBJProxy : FObj
    {
        #region 常量定义
        //主动推送编号
        private const int MARKNO_PUSH_PARAMS = 0;
        /// <summary>
        /// Each packet kind has its own mark number, passed with this object to Poll_JustOnce, so
        /// parameter and state pushes are queued apart.
        /// </summary>
        private const int MARKNO_PUSH_STATE = 1;
        #endregion
        public BorderSearch_OBJProxy(int objsys_idx, UInt32 id, IBorderSearchService borderSearch)
            :base(objsys_idx)
        {
            this.ID = id;
            this.mBorderSearch = borderSearch;
            mBorderSearch.PropertyChanged += mBorderSearch_PropertyChanged;
        }

        private void mBorderSearch_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names found in neither list cause no push, so a new service property must
            // be added to one of the lists to reach clients automatically.
            if (propertyname_params.Contains(e.PropertyName))
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;//获取一次，缓存在不超时任务列表末尾一次，且只有一次的方式来推动状态改变，避免频繁推送
                    // The packet is read when the queued task runs, not when the event fired, so
                    // it carries the values current at that moment.
                    GetValue(null, 0, MEMID_PARAMS, out infodata);
                    CurrObjSys.PushObjInfoEx(this, MEMID_PARAMS, infodata);
                }
                    , this, MARKNO_PUSH_PARAMS);
            }
            else if (propertyname_state.Contains(e.PropertyName))
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    GetValue(null, 0, MEMID_STATE, out infodata);
                    CurrObjSys.PushObjInfoEx(this, MEMID_STATE, infodata);
                }
                    , this, MARKNO_PUSH_STATE);
            }
        }

        public override void GetValue(IFConn from, UInt32 srcid, UInt16 memid, out byte[] infodata)
        {
            switch (memid)
            {
                case MEMID_PARAMS:
                    {
                        // Mapper copies the service's properties into the packet, which is then
                        // serialized to JSON and turned into bytes; unknown member ids yield null.
                        var param = Mapper.Map<Pack_Params>(mBorderSearch);
                        var jsonStr = JsonConvert.SerializeObject(param);
                        infodata = jsonStr.StringToBytes();
                    }
                    break;
                case MEMID_STATE:
                    {
                        var state = Mapper.Map<Pack_State>(mBorderSearch);
                        var jsonStr = JsonConvert.SerializeObject(state);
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
                case MEMID_PARAMS:
                    {
                        var jsonStr = infodata.BytesToString();
                        // PopulateObject writes only the members present in the JSON onto the live
                        // service, so a partial packet leaves the other parameters as they were.
                        // Apply runs once, after all members are set, and member ids other than
                        // MEMID_PARAMS are ignored.
                        JsonConvert.PopulateObject(jsonStr, mBorderSearch);
                        mBorderSearch.Apply();
                    }
                    break;
            }
        }

        /// <summary>
        /// 调用函数
        /// </summary>
        /// <param name="from"></param>
        /// <param name="srcid"></param>
        /// <param name="magic"></param>
        /// <param name="funcid"></param>
        /// <param name="infodata"></param>
        public override void CallFunction(IFConn from, UInt32 srcid, UInt32 magic, UInt16 funcid, byte[] infodata)
        {
            // Only MEMID_GETVIEW is handled; any other funcid gets no reply at all.
            if (funcid == MEMID_GETVIEW)
            {
                mBorderSearch.GetView((asyncContext, retData) =>
                {
                    var jsonStr = JsonConvert.SerializeObject(retData);
                    // The reply goes back to the calling connection with its own srcid, magic and
                    // funcid so the caller can match it to the request. It is sent whenever the
                    // GetView callback runs.
                    CurrObjSys.PushCallFunctionEx(from, srcid, this.ID, magic, funcid, jsonStr.StringToBytes());
                }, null);
            }
        }

        /// <summary>
        /// Service given to the constructor; every read, write and view request goes to it.
        /// </summary>
        IBorderSearchService mBorderSearch;

        #region 属性发生变化的属性
        /// <summary>
        /// Parameter names whose change pushes MEMID_PARAMS.
        /// </summary>
        private static string[] propertyname_params = new string[]
        {
            nameof(IBorderSearchService.Enable),
            nameof(IBorderSearchService.Valid),
            nameof(IBorderSearchService.TempADBySet),
            nameof(IBorderSearchService.TempAD),
            nameof(IBorderSearchService.TempRange),
            nameof(IBorderSearchService.TempRangePercent),
            nameof(IBorderSearchService.IsTempRangeByPercent),
            nameof(IBorderSearchService.SensorWidth),
            nameof(IBorderSearchService.N),
            nameof(IBorderSearchService.N2),
            nameof(IBorderSearchService.N3),
            nameof(IBorderSearchService.IsBreakDetect),
        };

        /// <summary>
        /// 属性发生变化（节拍1秒）
        /// </summary>
        private static string[] propertyname_state = new string[]
        {
            nameof(IBorderSearchService.Border_Backw),
            nameof(IBorderSearchService.Border_Forw),
            nameof(IBorderSearchService.Border),
            nameof(IBorderSearchService.Width),
            nameof(IBorderSearchService.Mid),
            nameof(IBorderSearchService.UpdateTime),
        };

        #endregion

    }
}
