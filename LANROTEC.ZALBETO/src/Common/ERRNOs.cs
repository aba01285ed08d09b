/*
 * Error codes reported by the heating controller, each with a Chinese description: 0xff marks a
 * lost PLC connection, and 0 to 4 cover no fan, an open heater rod, a short circuit, no power and
 * zero line speed.
 */
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.ZALBETO.Common
{
    public static class ERRNOs
    {
        public static ERRNO ERRNO_PLC_DISCONNECTED = new ERRNO() { Code = 0xff, Descrption = "加热PLC连接断开" };
        /// <summary>
        /// Only this entry sets OffIsError; every other entry leaves it at its default.
        /// </summary>
        public static ERRNO ERRNO_NO_FAN = new ERRNO() { Code = 0, Descrption = "风机没开，不能加热", OffIsError = true };

        public static ERRNO ERRNO_OPEN_CIRCUIT = new ERRNO() { Code = 1, Descrption = "加热棒断路" };
        public static ERRNO ERRNO_SHORT_CIRCUIT = new ERRNO() { Code = 2, Descrption = "加热控制板短路" };
        public static ERRNO ERRNO_POWER_OFF = new ERRNO() { Code = 3, Descrption = "电源没开启或电流计损坏" };
        public static ERRNO ERRNO_NO_VELOCITY = new ERRNO() { Code = 4, Descrption = "线速度=0,没生产" };
    }
}
