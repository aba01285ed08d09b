/*
 * A static table of error codes. It defines codes 1 to 10 with a BASE_ prefix and 11 and 12 with a
 * SCAN_ prefix, each paired with a Chinese description. The static constructor builds all twelve
 * ERRNO objects before any field is first read.
 */
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.Thick.Blowing.Common {
    public static class ERRNOs {
       /// <summary>
       /// Public static and not readonly, so any code can replace an entry after the static
       /// constructor has filled it.
       /// </summary>
       public static ERRNO BASE_ERRNO_RINGTEST;

        public static ERRNO BASE_ERRNO_AD_MIN;

        public static ERRNO BASE_ERRNO_AD_MAX;

        public static ERRNO BASE_ERRNO_EMERGENCY;

        public static ERRNO BASE_ERRNO_LIMIT;

        public static ERRNO BASE_ERRNO_FLYAD7DISCONNECTED;

        public static ERRNO BASE_ERRNO_LICENSE_TIP;

        public static ERRNO BASE_ERRNO_LICENSE;

        public static ERRNO BASE_ERRNO_FILE_ERR_RESTORE;

        public static ERRNO BASE_ERRNO_FILE_RESTORE;


        public static ERRNO SCAN_ERRNO_OVERCTRL;

        public static ERRNO SCAN_ERRNO_OVERTOL;

        /// <summary>
        /// Assigns codes in strictly increasing order from 1 to 12 with no gaps or repeats. A new
        /// entry needs a code that does not collide with these.
        /// </summary>
        static ERRNOs() {
            BASE_ERRNO_RINGTEST = new ERRNO() { Code = 1, Descrption = "报警测试" };
            BASE_ERRNO_AD_MIN = new ERRNO() { Code = 2, Descrption = "AD值太小" };
            BASE_ERRNO_AD_MAX = new ERRNO() { Code = 3, Descrption = "AD值太大" };
            BASE_ERRNO_EMERGENCY = new ERRNO() { Code = 4, Descrption = "急停" };
            BASE_ERRNO_LIMIT = new ERRNO() { Code = 5, Descrption = "限位" };
            BASE_ERRNO_FLYAD7DISCONNECTED = new ERRNO() { Code = 6, Descrption = "枫莱尔控制器连接断开" };
            BASE_ERRNO_LICENSE_TIP = new ERRNO() { Code = 7, Descrption = "授权将要过期" };
            BASE_ERRNO_LICENSE = new ERRNO() { Code = 8, Descrption = "授权限制" };
            BASE_ERRNO_FILE_ERR_RESTORE = new ERRNO() { Code = 9, Descrption = "数据文件异常，恢复不成功" };
            BASE_ERRNO_FILE_RESTORE = new ERRNO() { Code = 10, Descrption = "数据文件异常，恢复成功" };
            SCAN_ERRNO_OVERCTRL = new ERRNO() { Code = 11, Descrption = "扫描超控制报警" };
            SCAN_ERRNO_OVERTOL = new ERRNO() { Code = 12, Descrption = "扫描超规格报警" };
        }
    }

}
