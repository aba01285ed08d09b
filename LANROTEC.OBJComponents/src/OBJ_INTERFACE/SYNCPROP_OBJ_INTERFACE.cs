/*
 * Numbers the push and call ids of the property synchronization object; SyncProp_OBJProxy builds
 * the JSON maps these ids carry.
 */
namespace LANROTEC.OBJComponents.OBJ_INTERFACE
{
    public class SYNCPROP_OBJ_INTERFACE
    {
        public const ushort PUSH_DATA = 0x05;
        public const ushort CALL_GET_ALL_DATA = 0x01;
        public const ushort CALL_GET_DATA = 0x02;
        public const ushort CALL_SET_DATA = 0x03;

        public SYNCPROP_OBJ_INTERFACE()
        {

        }
    }
}
