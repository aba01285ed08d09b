/*
 * Declares the error catalogue as static ERRNO instances, each pairing a numeric Code with a
 * Chinese Descrption text. No two entries here share a code, so a new entry should take a number
 * not used below.
 */
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.Thick.Base.Common
{
    public static class ERRNOs
    {
        /// <summary>
        /// Codes 1 to 14 run without gaps and cover an alarm test, AD values out of range,
        /// emergency stop, limits, controller disconnection, licensing, data-file recovery, scan
        /// alarms, database rebuild and an AD card version check.
        /// </summary>
        public static ERRNO BASE_ERRNO_RINGTEST = new ERRNO { Code = 1, Descrption = @"报警测试" };
        public static ERRNO BASE_ERRNO_AD_MIN = new ERRNO { Code = 2, Descrption = @"AD值太小" };
        public static ERRNO BASE_ERRNO_AD_MAX = new ERRNO { Code = 3, Descrption = @"AD值太大" };
        public static ERRNO BASE_ERRNO_EMERGENCY = new ERRNO { Code = 4, Descrption = @"急停" };
        public static ERRNO BASE_ERRNO_LIMIT = new ERRNO { Code = 5, Descrption = @"限位" };
        public static ERRNO BASE_ERRNO_FLYAD7DISCONNECTED = new ERRNO { Code = 6, Descrption = @"北辰控制器连接断开" };
        public static ERRNO BASE_ERRNO_LICENSE_TIP = new ERRNO { Code = 7, Descrption = @"授权将要过期" };
        public static ERRNO BASE_ERRNO_LICENSE = new ERRNO { Code = 8, Descrption = @"授权限制" };
        public static ERRNO BASE_ERRNO_FILE_ERR_RESTORE = new ERRNO { Code = 9, Descrption = @"数据文件异常，恢复不成功" };
        public static ERRNO BASE_ERRNO_FILE_RESTORE = new ERRNO { Code = 10, Descrption = @"数据文件异常，恢复成功" };
        public static ERRNO SCAN_ERRNO_OVERCTRL = new ERRNO { Code = 11, Descrption = @"扫描超控制报警" };
        public static ERRNO SCAN_ERRNO_OVERTOL = new ERRNO { Code = 12, Descrption = @"扫描超规格报警" };
        public static ERRNO BASE_ERRNO_DB = new ERRNO { Code = 13, Descrption = @"数据库异常,重建" };
        public static ERRNO BASE_ERRNO_TIMEGRIDADV = new ERRNO { Code = 14, Descrption = @"AD卡版本太低,不能启动 [高级AD数据]" };
        /// <summary>
        /// Codes 15 to 19 are not assigned here; codes 20 to 22 mark fatal scan, synchronization
        /// and measurement-sync parameter errors whose descriptions say operation must stop.
        /// </summary>
        public static ERRNO SCAN_ERRNO_FATAL = new ERRNO { Code = 20, Descrption = @"扫描异常，致命错误 必须停止扫描" };
        public static ERRNO SYNC_ERRNO_FATAL = new ERRNO { Code = 21, Descrption = @"同步异常，致命错误 必须停止扫描" };
        public static ERRNO MEASURE_SYNC_ERRNO_FATAL = new ERRNO { Code = 22, Descrption = @"测量同步参数异常，致命错误 必须停止" };
    }
}
