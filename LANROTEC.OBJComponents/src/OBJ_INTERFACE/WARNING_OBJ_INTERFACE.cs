/*
 * Numbers the warning object members: parameter get, set and push all use id 0, and the calls
 * reset or silence the system.
 */
namespace LANROTEC.OBJComponents.OBJ_INTERFACE
{
    public class WARNING_OBJ_INTERFACE
    {
        public const ushort GET_PARAMS = 0x00;
        public const ushort SET_PARAMS = 0x00;
        public const ushort PUSH_PARAMS = 0x00;

        public const ushort CALL_RESET = 0x01;
        public const ushort CALL_SILENCE = 0x02;
    }
}
