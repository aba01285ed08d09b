/*
 * Enums for scan-area results and status and for motion orders and status. DRIVE_MAN_ORDER values
 * are character codes, so IDLE is 73 ('I').
 */
namespace BriveNia
{
    // 扫描结果，错误输出
    public enum AREA_ERR
    {
        NO_ERR = 0,
        DUP_ACCESS = 1,
        ERR_ACCESS = 2,
    }

    // 扫描区域状态
    public enum AREA_STATUS
    {
        NOTLOAD = 0,
        RDERR = 1,
        NOTVALID = 2,
        WRERR = 3,
        VALID = 4,
        VALID_DIRTY = 5,
        VALID_WRERR = 6,
    }

    // 运动指令
    public enum DRIVE_MAN_ORDER
    {
        IDLE = 'I',
        RUNTO = 'R',
        ORIGIN = 'O',
        BACKWORD = 'B',
        FORWORD = 'F',
        STOP = 'S',
        SYNC = 'D',
        SYNC2 = 'P',
    }

    // 运动状态
    public enum DRIVE_MAN_STATUS
    {
        STOP = 0,
        RUNNING = 1,
        STOP_MANUAL = 2,
        LIMIT = 3,
        /// <summary>
        /// The DMS_ names alias the values above, so DMS_STP1 equals STOP.
        /// </summary>
        DMS_STP1 = STOP,
        DMS_FLAT = STOP_MANUAL,
        DMS_ERROR = LIMIT,
    }
}
