/*
 * Client proxy for a remote warning service: it mirrors the server's parameters in Enable and
 * IsRinging, forwards Reset and Silence as remote calls, and exposes two buffer clients on the
 * next two object IDs. Parameter updates arrive as JSON under PUSH_PARAMS and are copied into this
 * object, both when the server pushes them and as the reply to the GET_PARAMS read sent on
 * connect. The ignoreSet flag tells incoming updates apart from local edits, so only local edits
 * go back to the server.
 */
using FObjBase;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using LANROTEC.OBJComponents.OBJ_INTERFACE;
using Misc;
using Newtonsoft.Json;

namespace LANROTEC.OBJComponents.Client
{
    /// <summary>
    /// 报警服务的客户端: 参数在 id, 当前报警列表在 id+1, 报警历史在 id+2
    /// </summary>
    public class WarningServiceClient : FObjServiceClient, IWarningService
    {
        bool enable = true;
        /// <summary>
        /// True only while a server push is being applied, so the Enable setter does not echo the
        /// received value back to the server.
        /// </summary>
        bool ignoreSet;

        public bool Enable
        {
            get { return enable; }
            set
            {
                if (enable == value) return;
                enable = value;
                NotifyPropertyChanged();
                // Sends only this field, serialized as {"Enable":false} when switched off.
                if (!ignoreSet)
                    CurrObjSys.SetValueEx(mConn, mServerID, ID, WARNING_OBJ_INTERFACE.SET_PARAMS, Converter.StringToBytes(JsonConvert.SerializeObject(new { Enable })));
            }
        }

        /// <summary>
        /// JsonProperty lets PopulateObject set the private setter when a push is applied.
        /// </summary>
        [JsonProperty]
        public bool IsRinging { get; private set; }

        public IBuffer<LanrotecData_WarningHistory> ReasonList { get; }

        public IBuffer<LanrotecData_WarningHistory> NewestList { get; }

        public WarningServiceClient(uint serviceId) : this(serviceId, null)
        {
        }

        public WarningServiceClient(uint serviceId, string connName) : base(serviceId, connName)
        {
            ReasonList = new BufferServiceClient<LanrotecData_WarningHistory>(serviceId + 1, connName);
            NewestList = new BufferServiceClient<LanrotecData_WarningHistory>(serviceId + 2, connName);
        }

        public override void ConnectNotify(IFConn from)
        {
            base.ConnectNotify(from);
            if (from.IsConnected)
            {
                //先订阅, 再读取, 之间的改变不会丢失
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, 0xffffffff, SENSE_CONFIG.ADD);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, WARNING_OBJ_INTERFACE.GET_PARAMS);
            }
        }

        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            PushInfo(from, srcid, memid, infodata);
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            if (infoid != WARNING_OBJ_INTERFACE.PUSH_PARAMS)
                return;
            ignoreSet = true;
            JsonConvert.PopulateObject(Converter.BytesToString(infodata), this);
            ignoreSet = false;
        }

        public void Reset()
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, WARNING_OBJ_INTERFACE.CALL_RESET, null);
        }

        public void Silence()
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, WARNING_OBJ_INTERFACE.CALL_SILENCE, null);
        }
    }
}
