/*
 * Numbers the get, set, push and call members of the buffer object protocol and defines the JSON
 * packets they carry. Ids are counted separately for each kind of operation. SET_PARAMS,
 * GET_PARAMS and PUSH_PARAMS all share 0, while GET_STATUS, PUSH_STATUS and CALL_GETRECORD all
 * share 1.
 */
namespace LANROTEC.OBJComponents.OBJ_INTERFACE
{
    public class BUFFER_OBJ_INTERFACE
    {
        public const ushort SET_PARAMS = 0x00;
        public const ushort GET_PARAMS = 0x00;
        public const ushort GET_STATUS = 0x01;
        public const ushort PUSH_PARAMS = 0x00;
        public const ushort PUSH_STATUS = 0x01;
        public const ushort PUSH_BUFFERCHANGED = 0x0A;
        public const ushort CALL_GETRECORD = 0x01;
        public const ushort CALL_GETRECORD_NEWEST = 0x02;
        public const ushort CALL_RESET = 0x03;

        public class Pack_GetRecordRequest
        {
            public int last_id;
            public int count;
        }

        public class Pack_GetRecordNewestRequest
        {
            public int count;
        }

        public class Pack_Status
        {
            public int newestId;
            public int count;
        }
        
        public class Pack_Params
        {
            public int capcity;
        }
    }
}
