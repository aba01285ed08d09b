/*
 * Publishes the properties of a set of named INotifyPropertyChanged objects to remote clients and
 * applies property writes sent by them. Init subscribes once to every object in the name-to-object
 * map given to the constructor. Each property change is pushed as a nested JSON map of object name
 * to property name to value. Calls return every object's properties or one object's properties, or
 * write properties in the same nested shape, with values converted through PropertiesManager_JSON.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;

using FObjBase;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.OBJ_INTERFACE;
using LANROTEC.OBJComponents.IService;
using Misc;

using Newtonsoft.Json;

namespace LANROTEC.OBJComponents.Server.OBJProxy
{
    public class SyncProp_OBJProxy : FObj
    {
        /// <summary>
        /// Maps each published name to its object. Change events are traced back to a name by
        /// comparing object references.
        /// </summary>
        Dictionary<string, INotifyPropertyChanged> ObjNames;

        public SyncProp_OBJProxy(int objsys_idx,uint serverID, Dictionary<string, INotifyPropertyChanged> objnames)
            : base(objsys_idx)
        {
            ID = serverID;
            this.ObjNames = objnames;
            Init();
        }

        void Init()
        {
            foreach (var o in ObjNames.Values)
            {
                o.PropertyChanged += new PropertyChangedEventHandler(Data_PropertyChanged);
            }
        }

        void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Finds the sender's published name by reference, taking the first match. First throws
            // if the sender is not in the map. Example: a change to property P on the object
            // published as "." pushes {".":{"P":value}}.
            var name = ObjNames.Where(kv => kv.Value == sender).Select(kv => kv.Key).First();

            var push = new Dictionary<string, Dictionary<string, object>>
            {
                {
                    name, new Dictionary<string, object>
                    {
                        {e.PropertyName, sender.GetValue(e.PropertyName)}
                    }
                }
            };

            var json = JsonConvert.SerializeObject(push);
            FObjSys.Current.PushObjInfoEx(this, SYNCPROP_OBJ_INTERFACE.PUSH_DATA, Converter.StringToBytes(json));
        }

        //dso是propdatas
        private Dictionary<string, object> GetDso(object obj)
        {
            // Chooses which properties to send. An IPropertyOpt whose GetSyncPropNames returns
            // null sends all its properties minus those in GetNoSyncPropNames. A non-null list is
            // used as given. Any other object sends all its properties.
            List<string> propertyNames = new List<string>();
            if (obj is IPropertyOpt)
            {
                var opt = obj as IPropertyOpt;
                var nstype = opt.GetSyncPropNames();
                if (nstype == null)//全部
                {
                    propertyNames.AddRange(obj.GetAllPropertyNames());
                    var noSyncNames = opt.GetNoSyncPropNames();
                    if (noSyncNames != null)
                    {
                        propertyNames.RemoveAll(n => noSyncNames.Contains(n));
                    }
                }
                else
                    propertyNames.AddRange(nstype);
            }
            else
            {
                propertyNames.AddRange(obj.GetAllPropertyNames());
            }
            var propDatas = new Dictionary<string, object>();
            
            foreach (var s in propertyNames)
            {
                var v = obj.GetValue(s);
                // Add throws on a repeated name, so a sync list containing duplicates makes the
                // whole call fail.
                propDatas.Add(s, v);
            }
            return propDatas;
        }
        

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case SYNCPROP_OBJ_INTERFACE.CALL_GET_ALL_DATA:
                    {
                        // The reply holds one entry for each published name, each containing that
                        // object's chosen properties.
                        var push = new Dictionary<string, Dictionary<string, object>>();
                        foreach (var kv in ObjNames)
                        {
                            push.Add(kv.Key, GetDso(kv.Value));
                        }

                        var json = JsonConvert.SerializeObject(push);
                        FObjSys.Current.PushCallFunctionEx(from, srcid, ID, magic, funcid, Converter.StringToBytes(json));
                    }
                    break;
                case SYNCPROP_OBJ_INTERFACE.CALL_GET_DATA:
                    {
                        var json = Converter.BytesToString(infodata);
                        // The payload is a JSON string holding one published name, such as "."; an
                        // unknown name makes the dictionary lookup throw.
                        var gp = JsonConvert.DeserializeObject<string>(json);
                        var push = new Dictionary<string, Dictionary<string, object>>();

                        var obj=ObjNames[gp];
                        push.Add(gp, GetDso(obj));

                        json = JsonConvert.SerializeObject(push);
                        FObjSys.Current.PushCallFunctionEx(from, srcid, ID, magic, funcid, Converter.StringToBytes(json));
                    }
					break;
                case SYNCPROP_OBJ_INTERFACE.CALL_SET_DATA:
                    {
                        var json = Converter.BytesToString(infodata);
                        // Writes use the same nested shape as the pushes. Values arrive as
                        // Json.NET objects such as long or JObject, and PropertiesManager_JSON
                        // converts each one to its property's type. No reply is sent. Clients see
                        // the new values through the change pushes if the object raises
                        // PropertyChanged.
                        var pd = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(json);
                        foreach (var o in pd)
                        {
                            var obj = ObjNames[o.Key];
                            foreach (var kv in o.Value)
                            {
                                PropertiesManager_JSON.SetValue(obj, kv.Key, kv.Value);
                            }
                        }
                    }
                    break;
            }
        }
    }
}
