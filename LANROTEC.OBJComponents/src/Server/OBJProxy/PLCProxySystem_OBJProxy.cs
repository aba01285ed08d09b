/*
 * Exposes an IPLCProxySystemService as a remote object that sets, feeds and removes plans on
 * request. The constructor also creates a SyncProp_OBJProxy at the next object id, which publishes
 * the service's own properties under the name ".". For that reason the service must implement
 * INotifyPropertyChanged, or the cast throws. Each plan call decodes a JSON request and forwards
 * it to the service. Only CALL_SET_PLAN2 sends a reply.
 */
using FObjBase;
using Misc;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using LANROTEC.OBJComponents.OBJ_INTERFACE;
using Newtonsoft.Json;
namespace LANROTEC.OBJComponents.Server.OBJProxy
{
    public class PLCProxySystem_OBJProxy : FObj
    {
		IPLCProxySystemService plcos;
		SyncProp_OBJProxy syncProp_OBJProxy;
		
		public PLCProxySystem_OBJProxy(int objsys_idx, uint serverID, IPLCProxySystemService plcos)
            : base(objsys_idx)
        {
			ID=serverID;
			this.plcos=plcos;
			// The property proxy takes the id after this one; for example, serverID 10 gives the
			// sync proxy id 11.
			syncProp_OBJProxy=new SyncProp_OBJProxy(objsys_idx, serverID+1, new System.Collections.Generic.Dictionary<string, System.ComponentModel.INotifyPropertyChanged>{
				{".", (System.ComponentModel.INotifyPropertyChanged)plcos}
			});
		}
		
		
        public override void CallFunction(IFConn from, uint srcid,  uint magic,  ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case PLCOS_OBJ_INTERFACE.CALL_SET_PLAN:
                    {
                        var json = Converter.BytesToString(infodata);
                        var obj = JsonConvert.DeserializeObject<PLCOS_OBJ_INTERFACE.Pack_SetPlanRequest>(json);
                        // The planid comes from the request, and no reply is sent.
                        plcos.SetPlan(obj.objname, obj.propertyNames, obj.planid);
                    }
                    break;
                case PLCOS_OBJ_INTERFACE.CALL_SET_PLAN2:
                    {
                        var json = Converter.BytesToString(infodata);
                        var obj = JsonConvert.DeserializeObject<PLCOS_OBJ_INTERFACE.Pack_SetPlan2Request>(json);
                        // The service chooses the planid and passes it to the callback together
                        // with the ConnContext. The reply goes to the connection stored in that
                        // context, with srcid, magic and funcid captured from this call.
                        plcos.SetPlan(obj.objname, obj.propertyNames, (planid, context) =>
                        {
                            var conn = context as ConnContext;
                            var obj1 = new PLCOS_OBJ_INTERFACE.Pack_SetPlan2Reponse
                            {
                                planid = planid
                            };
                            var json1 = JsonConvert.SerializeObject(obj1);
                            CurrObjSys.PushCallFunctionEx(conn.from, srcid, ID, magic, funcid, Converter.StringToBytes(json1));

                        }, new ConnContext(from, srcid, magic));
                    }
                    break;
                case PLCOS_OBJ_INTERFACE.CALL_FEED_PLAN:
                    {
                        var json = Converter.BytesToString(infodata);
                        var obj = JsonConvert.DeserializeObject<PLCOS_OBJ_INTERFACE.Pack_FeedPlanRequest>(json);
                        plcos.FeedPlan(obj.planid);
                    }
                    break;
                case PLCOS_OBJ_INTERFACE.CALL_REMOVE_PLAN:
                    {
                        var json = Converter.BytesToString(infodata);
                        // The remove request is read as Pack_FeedPlanRequest. Both packets hold
                        // only planid, so the same JSON fills either one.
                        var obj = JsonConvert.DeserializeObject<PLCOS_OBJ_INTERFACE.Pack_FeedPlanRequest>(json);
                        plcos.RemovePlan(obj.planid);
                    }
                    break;
            }
		}
	}


}
