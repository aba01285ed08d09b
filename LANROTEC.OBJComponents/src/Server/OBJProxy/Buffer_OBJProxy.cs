/*
 * Exposes an IBuffer<T> as a remote object. It answers parameter and status reads, capacity
 * writes, and record fetch and reset calls, using JSON text for every payload it parses or sends.
 * The constructor subscribes to the buffer's events. Each BufferChanged is forwarded at once,
 * while changes to NewestID, Count or Capacity schedule status or parameter pushes through the
 * poll module. Record fetches finish asynchronously: the caller's connection, source id and magic
 * travel in a ConnContext and address the reply.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Misc;

using FObjBase;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.OBJ_INTERFACE;
using LANROTEC.OBJComponents.IService;

namespace LANROTEC.OBJComponents.Server.OBJProxy
{
    public class Buffer_OBJProxy<T> : FObj
    {
        /// <summary>
        /// Separate mark numbers, used together with this object when scheduling one-off pushes, so
        /// status pushes and parameter pushes are scheduled under different marks.
        /// </summary>
        const int MARKNO_PUSH_STATUS = 1;
        const int MARKNO_PUSH_PARAMS = 2;

        IBuffer<T> buffer;

        public Buffer_OBJProxy(int objsys_idx, uint id, IBuffer<T> buffer)
            : base(objsys_idx)
        {
            this.ID = id;

            this.buffer = buffer;
            buffer.BufferChanged += new NotifyBufferChangedEventHandler<T>(Buffer_BufferChanged);
            buffer.PropertyChanged += new PropertyChangedEventHandler(Buffer_PropertyChanged);
        }

        /// <summary>
        /// Serializes the whole event args (action, items, IDs and counts) and pushes them
        /// immediately, not through the poll module.
        /// </summary>
        void Buffer_BufferChanged(object sender, NotifyBufferChangedEventArgs<T> e)
        {
            var json = JsonConvert.SerializeObject(e);
            CurrObjSys.PushObjInfoEx(this, BUFFER_OBJ_INTERFACE.PUSH_BUFFERCHANGED, Converter.StringToBytes(json));
        }

        void Buffer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // NewestID and Count both feed the same status packet, so a change to either one
            // schedules a status push. The packet is built by GetValue when the scheduled action
            // runs, so it shows the buffer's state at that moment rather than at the event.
            if (e.PropertyName == "NewestID" || e.PropertyName == "Count")
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] s;
                    // PUSH_STATUS equals GET_STATUS (1), so GetValue returns the Pack_Status JSON.
                    GetValue(null, 0, BUFFER_OBJ_INTERFACE.PUSH_STATUS, out s);
                    CurrObjSys.PushObjInfoEx(this, BUFFER_OBJ_INTERFACE.PUSH_STATUS, s);
                }
                    , this, MARKNO_PUSH_STATUS);

            if (e.PropertyName == "Capacity")
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] s;
                    // PUSH_PARAMS equals GET_PARAMS (0), so GetValue returns the Pack_Params JSON.
                    GetValue(null, 0, BUFFER_OBJ_INTERFACE.PUSH_PARAMS, out s);
                    CurrObjSys.PushObjInfoEx(this, BUFFER_OBJ_INTERFACE.PUSH_PARAMS, s);
                }
                    , this, MARKNO_PUSH_PARAMS);
        }

        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                // Only SET_PARAMS (0) is handled: the JSON Pack_Params sets the buffer capacity.
                // Other member ids are ignored.
                case BUFFER_OBJ_INTERFACE.SET_PARAMS:
                    var json = Converter.BytesToString(infodata);
                    var pp = JsonConvert.DeserializeObject<BUFFER_OBJ_INTERFACE.Pack_Params>(json);
                    buffer.Capacity = pp.capcity;
                    break;
            }
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case BUFFER_OBJ_INTERFACE.GET_PARAMS:
                    {
                        var pp = new BUFFER_OBJ_INTERFACE.Pack_Params
                        {
                            capcity = buffer.Capacity
                        };

                        var json = JsonConvert.SerializeObject(pp);
                        infodata = Converter.StringToBytes(json);
                    }
                    break;
                case BUFFER_OBJ_INTERFACE.GET_STATUS:
                    {
                        var ps = new BUFFER_OBJ_INTERFACE.Pack_Status
                        {
                            newestId = buffer.NewestID,
                            count = buffer.Count
                        };

                        var json = JsonConvert.SerializeObject(ps);
                        infodata = Converter.StringToBytes(json);
                    }
                    break;
                // Unknown member ids return null data.
                default:
                    infodata = null;
                    break;
            }
        }

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case BUFFER_OBJ_INTERFACE.CALL_GETRECORD:
                    {
                        var json = Converter.BytesToString(infodata);
                        var gr = JsonConvert.DeserializeObject<BUFFER_OBJ_INTERFACE.Pack_GetRecordRequest>(json);
                        // The callback runs once the buffer has the records. retData is serialized
                        // as is and sent as the CALL_GETRECORD reply to the connection, source id
                        // and magic saved in the ConnContext.
                        buffer.GetRecord(gr.last_id, gr.count, (asyncContext, retData) =>
                        {
                            var conn = asyncContext as ConnContext;
                            var json1 = JsonConvert.SerializeObject(retData);
                            CurrObjSys.PushCallFunctionEx(conn.from, conn.srcid, ID, conn.magic, BUFFER_OBJ_INTERFACE.CALL_GETRECORD, Converter.StringToBytes(json1));
                        }, new ConnContext(from, srcid, magic));
                    }
                    break;
                case BUFFER_OBJ_INTERFACE.CALL_GETRECORD_NEWEST:
                    {
                        var json = Converter.BytesToString(infodata);
                        var gr = JsonConvert.DeserializeObject<BUFFER_OBJ_INTERFACE.Pack_GetRecordNewestRequest>(json);
                        // The count-only GetRecord overload serves CALL_GETRECORD_NEWEST, and the
                        // reply goes out under the same function id.
                        buffer.GetRecord(gr.count, (asyncContext, retData) =>
                        {
                            var conn = asyncContext as ConnContext;
                            // If retData is not a GetRecordReponse<T>, rd is null and the reply
                            // carries the JSON text null.
                            var rd = retData as GetRecordReponse<T>;
                            var json1 = JsonConvert.SerializeObject(rd);
                            CurrObjSys.PushCallFunctionEx(conn.from, conn.srcid, ID, conn.magic, funcid, Converter.StringToBytes(json1));
                        }, new ConnContext(from, srcid, magic));
                    }
                    break;
                // Reset takes no payload and sends no reply; function ids not listed here are
                // ignored.
                case BUFFER_OBJ_INTERFACE.CALL_RESET:
                    buffer.Reset();
                    break;
            }
        }
    }
}
