/*
 * Numbers the push and the two calls of the JSON dictionary object and defines their packets. A
 * get by key is answered with a DistCell, and a set sends a key with a JObject value.
 */
using LANROTEC.OBJComponents.IService;
using Newtonsoft.Json.Linq;

namespace LANROTEC.OBJComponents.OBJ_INTERFACE
{
    public class JSONDIST_OBJ_INTERFACE 
    {
		public const ushort PUSH_ValueChanged =0;
		public const ushort CALL_GetValue = 1;
		public const ushort CALL_SetValue = 2;
		
		public class Pack_CallGetValueRequest
        {
            public string key;
        }
		
		public class Pack_CallGetValueReponse
        {
            public DistCell distCell;
        }
		
		public class Pack_CallSetValueRequest
        {
            public string key;
            public JObject value;
        }
	}
}
