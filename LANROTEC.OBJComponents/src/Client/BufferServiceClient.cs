/*
 * Client proxy for a remote buffer. On each connect it subscribes to all pushes and requests the
 * parameters and status. GET replies and pushes both go through PushInfo, which decodes the JSON
 * text and updates Capacity, NewestID and Count or raises BufferChanged. Record reads are
 * asynchronous calls; their reply is decoded as GetRecordReponse<T> and handed to the caller's
 * callback with its context.
 */
using System;
using FObjBase;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using LANROTEC.OBJComponents.OBJ_INTERFACE;
using Misc;
using Newtonsoft.Json;

namespace LANROTEC.OBJComponents.Client
{
    /// <summary>
    /// 远程 Buffer_OBJProxy 的客户端
    /// </summary>
    public class BufferServiceClient<T> : FObjServiceClient, IBuffer<T>
    {
        int capacity;

        /// <summary>
        /// Stays -1 until the first status arrives from the server.
        /// </summary>
        public int NewestID { get; private set; } = -1;

        public int Count { get; private set; }

        public int Capacity
        {
            get { return capacity; }
            // Equal values are skipped, so no redundant SET goes out. The field and
            // PropertyChanged change before the server answers, and a later PUSH_PARAMS from the
            // server overwrites the field.
            set
            {
                if (capacity == value) return;
                capacity = value;
                NotifyPropertyChanged();
                CurrObjSys.SetValueEx(mConn, mServerID, ID, BUFFER_OBJ_INTERFACE.SET_PARAMS, Converter.StringToBytes(JsonConvert.SerializeObject(new BUFFER_OBJ_INTERFACE.Pack_Params() { capcity = value })));
            }
        }

        public event NotifyBufferChangedEventHandler<T> BufferChanged;

        public BufferServiceClient(uint serviceId, string connName) : base(serviceId, connName)
        {
        }

        public override void ConnectNotify(IFConn from)
        {
            base.ConnectNotify(from);
            if (from.IsConnected)
            {
                // Mask 0xffffffff subscribes to every info id, including ids of 32 and above,
                // which match only under a full mask. It is sent on every connect, because a
                // server drops a connection's subscriptions when that connection closes.
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, 0xffffffff, SENSE_CONFIG.ADD);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, BUFFER_OBJ_INTERFACE.GET_PARAMS);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, BUFFER_OBJ_INTERFACE.GET_STATUS);
            }
        }

        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            // The member id of a GET reply is handled as an info id, so a reply is decoded only
            // when its id equals one of the PUSH_ constants in PushInfo.
            PushInfo(from, srcid, memid, infodata);
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            string json = Converter.BytesToString(infodata);
            switch (infoid)
            {
                case BUFFER_OBJ_INTERFACE.PUSH_PARAMS:
                    // Sets the field rather than the property, so a server update does not send a
                    // SET back.
                    capacity = JsonConvert.DeserializeObject<BUFFER_OBJ_INTERFACE.Pack_Params>(json).capcity;
                    NotifyPropertyChanged(nameof(Capacity));
                    break;
                case BUFFER_OBJ_INTERFACE.PUSH_STATUS:
                    var status = JsonConvert.DeserializeObject<BUFFER_OBJ_INTERFACE.Pack_Status>(json);
                    NewestID = status.newestId;
                    Count = status.count;
                    break;
                case BUFFER_OBJ_INTERFACE.PUSH_BUFFERCHANGED:
                    BufferChanged?.Invoke(this, JsonConvert.DeserializeObject<NotifyBufferChangedEventArgs<T>>(json));
                    break;
            }
        }

        public void GetRecord(int last_id, int count, AsyncCBHandler asyncCB, object asyncContext)
        {
            var request = new BUFFER_OBJ_INTERFACE.Pack_GetRecordRequest() { last_id = last_id, count = count };
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, BUFFER_OBJ_INTERFACE.CALL_GETRECORD, Converter.StringToBytes(JsonConvert.SerializeObject(request)), asyncCB, asyncContext);
        }

        public void GetRecord(int count, AsyncCBHandler asyncCB, object asyncContext)
        {
            var request = new BUFFER_OBJ_INTERFACE.Pack_GetRecordNewestRequest() { count = count };
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, BUFFER_OBJ_INTERFACE.CALL_GETRECORD_NEWEST, Converter.StringToBytes(JsonConvert.SerializeObject(request)), asyncCB, asyncContext);
        }

        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object asyncDelegate, object asyncContext)
        {
            // Every call reply is decoded as GetRecordReponse<T>, whatever its funcid; when no
            // callback was stored, as with Reset, the null-conditional invoke does nothing.
            var reponse = JsonConvert.DeserializeObject<GetRecordReponse<T>>(Converter.BytesToString(retdata));
            ((AsyncCBHandler)asyncDelegate)?.Invoke(asyncContext, reponse);
        }

        public void Reset()
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, BUFFER_OBJ_INTERFACE.CALL_RESET, null);
        }
    }
}
