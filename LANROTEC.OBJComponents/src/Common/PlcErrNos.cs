/*
 * Defines a shared error number, code 255, for a lost PLC connection.
 */
namespace LANROTEC.OBJComponents.Common
{
    public static class PlcErrNos
    {
        public static ERRNO ERRNO_PLC_DISCONNECTED = new ERRNO
        {
            Code = 255,
            Descrption = "PLC连接断开"
        };
    }
}
