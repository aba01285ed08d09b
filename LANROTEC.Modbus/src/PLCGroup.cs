/*
 * Holds a list of devices and a list of variables, deserializable with Newtonsoft.Json, with
 * device endpoints read through a custom IPEndPoint converter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LANROTEC.Modbus
{
    public class PLCGroup
    {
        public List<PLCDevice> Devices = new List<PLCDevice>();

        public List<PLCVariable> Variables = new List<PLCVariable>();

        public class PLCDevice
        {
            [JsonConverter(typeof(Misc.IPEndPointJsonConverter))]
            public System.Net.IPEndPoint EP;
        }

        public class PLCVariable
        {
            public int DeviceIndex;
            public string Mode;
            public int Addr;
            public string Type;
            public double Scale;

            public string OwnerName;
            public string PropertyName;

            public override string ToString()
            {
                // Owner A, property B, device 1, mode M and address 40 give "A.B dev1 [M](40)".
                return this.OwnerName + "." + this.PropertyName + " dev" + DeviceIndex + " [" + this.Mode + "](" + this.Addr + ")";
            }
        }
    }
}
