/*
 * Defines a keyed JSON value with its time, printed as [key]=json, and the event data that names
 * the key whose value changed.
 */
using System;

using NLog;

using Misc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace LANROTEC.OBJComponents.IService
{
    public class DistCell
    {
        public string Key;
        public System.DateTime Time;
        public JObject Value;

        public override string ToString()
        {
            return "[" + Key + "]=" + JsonConvert.SerializeObject(Value);
        }
    }

    public class JsonDistValueValueChangedEventArgs
    {
        public string key;
    }
}
