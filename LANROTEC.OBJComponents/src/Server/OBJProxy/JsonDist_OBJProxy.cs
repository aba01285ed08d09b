/*
 * Exposes an IJsonDistService as a remote object. Each ValueChanged event is pushed to clients as
 * the JSON of its event args, which name the changed key. Two calls read or write a value by key:
 * reads reply to the caller through a callback, and writes send no reply.
 */
using FObjBase;
using Misc;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using LANROTEC.OBJComponents.OBJ_INTERFACE;
using Newtonsoft.Json;
namespace LANROTEC.OBJComponents.Server.OBJProxy
{
    public class JsonDist_OBJProxy : FObj
    {
		IJsonDistService jsonDist;

		public JsonDist_OBJProxy(int objsys_idx, uint id, IJsonDistService jsonDist)
            : base(objsys_idx)
        {
            this.ID = id;
			this.jsonDist=jsonDist;
			jsonDist.ValueChanged+=new JsonDistValueChangedEventHandler(JsonDist_ValueChanged);
        }
		
        void JsonDist_ValueChanged(object sender, JsonDistValueValueChangedEventArgs  e)
        {
            var json = JsonConvert.SerializeObject(e);
            CurrObjSys.PushObjInfoEx(this, JSONDIST_OBJ_INTERFACE.PUSH_ValueChanged, Converter.StringToBytes(json));
		}
		public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case JSONDIST_OBJ_INTERFACE.CALL_GetValue:
                    {
                        var json = Converter.BytesToString(infodata);
                        var obj = JsonConvert.DeserializeObject<JSONDIST_OBJ_INTERFACE.Pack_CallGetValueRequest>(json);
                        // The caller's connection, source id, magic and function id are captured
                        // by the lambda, so the async context passed to the service is null.
                        // retData is serialized as is.
                        jsonDist.GetValue(obj.key, (asyncContext, retData) =>
                        {
                            var json1 = JsonConvert.SerializeObject(retData);
                            CurrObjSys.PushCallFunctionEx(from, srcid, ID, magic, funcid, Converter.StringToBytes(json1));
                        }, null);
                    }
                    break;
                case JSONDIST_OBJ_INTERFACE.CALL_SetValue:
                    {
                        var json = Converter.BytesToString(infodata);
                        var obj = JsonConvert.DeserializeObject<JSONDIST_OBJ_INTERFACE.Pack_CallSetValueRequest>(json);
                        // The JObject value is passed to the service unchanged. Any ValueChanged
                        // event it raises reaches clients through the push handler above.
                        jsonDist.SetValue(obj.key, obj.value);//JObject
                    }
                    break;
            }
		}
	}
}
