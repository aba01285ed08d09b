/*
 * Exposes a WarningSystem as a remote object. Its properties are read and written as a flat JSON
 * map of name to value, each property change is pushed as a one-entry map, and two calls reset or
 * silence it. The constructor also publishes the system's ReasonList and NewestList buffers
 * through two Buffer_OBJProxy objects at the next two ids, so one warning system takes three
 * consecutive object ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;

using FObjBase;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.OBJ_INTERFACE;
using Misc;

using Newtonsoft.Json;

namespace LANROTEC.OBJComponents.Server.OBJProxy
{
    public class WarningSystem_OBJProxy : FObj
    {
        const int MARKNO_PUSH_PARAMS = 0x01, MARKNO_PUSH_REASONLIST = 0x02, MARKNO_PUSH_NEWESTLIST = 0x03;
        
        WarningSystem mWarningSystem;
        Buffer_OBJProxy<LanrotecData_WarningHistory> mReasonListOBJProxy;
        Buffer_OBJProxy<LanrotecData_WarningHistory> mNewestListOBJProxy;

        public WarningSystem_OBJProxy(int objsys_idx, uint id, WarningSystem warningSystem)
            : base(objsys_idx)
        {
            ID = id;

            mWarningSystem = warningSystem;
            mWarningSystem.PropertyChanged += new PropertyChangedEventHandler(mWarningSystem_PropertyChanged);

            // Example: with id 20, the reason list is object 21 and the newest list is object 22.
            mReasonListOBJProxy = new Buffer_OBJProxy<LanrotecData_WarningHistory>(objsys_idx, id+1, mWarningSystem.ReasonList);
            mNewestListOBJProxy = new Buffer_OBJProxy<LanrotecData_WarningHistory>(objsys_idx, id+2, mWarningSystem.NewestList);
        }

        void mWarningSystem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var pp = new Dictionary<string, object>();

            // Only the changed property is sent, such as {"Name":value}. It is pushed under
            // PUSH_PARAMS (0), the same id that GET_PARAMS uses to answer with the full map.
            pp.Add(e.PropertyName, mWarningSystem.GetValue(e.PropertyName));

            var json = JsonConvert.SerializeObject(pp);
            CurrObjSys.PushObjInfoEx(this, WARNING_OBJ_INTERFACE.PUSH_PARAMS, Converter.StringToBytes(json));
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case WARNING_OBJ_INTERFACE.GET_PARAMS:
                    {
                        var pp = new Dictionary<string, object>();
                        // Returns every property named by GetPropertys with its current value;
                        // other member ids give null.
                        var propertynames = mWarningSystem.GetPropertys();
                        foreach (var n in propertynames)
                        {
                            pp.Add(n, mWarningSystem.GetValue(n));
                        }
                        var json = JsonConvert.SerializeObject(pp);
                        infodata = Converter.StringToBytes(json);
                        return;
                    }
            }
            infodata = null;
        }
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case WARNING_OBJ_INTERFACE.SET_PARAMS:
                    {
                        var json = Converter.BytesToString(infodata);
                        // Each entry is written by reflection and converted to the property's
                        // type. A missing or read-only name throws, which stops the remaining
                        // entries from being written.
                        var pp = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                        foreach (var kv in pp)
                        {
                            PropertiesManager_JSON.SetValue(mWarningSystem, kv.Key, kv.Value);
                        }
                        break;
                    }
            }
        }

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                // Both calls take no payload and send no reply; other function ids are ignored.
                case WARNING_OBJ_INTERFACE.CALL_RESET:
                    mWarningSystem.Reset();
                    break;

                case WARNING_OBJ_INTERFACE.CALL_SILENCE:
                    mWarningSystem.Silence();
                    break;
            }
        }
    }
}
