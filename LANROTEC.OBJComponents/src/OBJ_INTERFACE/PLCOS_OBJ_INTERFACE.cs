/*
 * Numbers the plan calls of the PLC proxy object and defines their request and reply packets.
 * CALL_SET_PLAN carries a planid in its request. CALL_SET_PLAN2 omits the planid and receives it
 * back in Pack_SetPlan2Reponse. Feed and remove name a plan by planid alone.
 */
using System.Collections.Generic;

namespace LANROTEC.OBJComponents.OBJ_INTERFACE
{
    public class PLCOS_OBJ_INTERFACE
    {
        public const ushort CALL_SET_PLAN = 0x03;
        public const ushort CALL_FEED_PLAN = 0x04;
        public const ushort CALL_REMOVE_PLAN = 0x05;
        public const ushort CALL_SET_PLAN2 = 0x06;

        public class Pack_SetPlanRequest
        {
            public string objname;
            public IEnumerable<string> propertyNames;
            public long planid;
        }

        public class Pack_FeedPlanRequest
        {
            public long planid;
        }

        public class Pack_RemovePlanRequest
        {
            public long planid;
        }

        public class Pack_SetPlan2Reponse
        {
            public long planid;
        }

        public class Pack_SetPlan2Request
        {
            public string objname;
            public IEnumerable<string> propertyNames;
        }
    }
}
