using System;

namespace LANROTEC.OBJComponents.Common
{
    /// <summary>
    /// ERRNo also can send to PLC, so its size is the same as written in PLC. 
    /// </summary>
    public struct ERRNO
    {
        /// <summary>
        /// 由于ERRNO需要传送到PLC中的Buff中<br/>
        /// 因此最大值设为不超过255<br/>
        /// 当存在Error时，要设置该项不为0
        /// </summary>
        public Byte Code;//1Byte
        /// <summary>
        /// 对错误提示的描述
        /// </summary>
        public string Descrption;
        /// <summary>
        /// 如果OffIsError=ON时，出现还原，则不认为是错误，WarningService不会记录该条错误
        /// </summary>
        public bool OffIsError;
    };
    /// <summary>
    /// 状态,ON : ERROR; OFF : CLEAR
    /// </summary>
    public enum ERR_STATE : int
    {
        /// <summary>
        /// ON is zero, so a default ERR_STATE reads as an active error; check explicitly rather
        /// than relying on a default value.
        /// </summary>
        ON =0,
        OFF,
        HAPPEN = ON,
        RESOLVE = OFF,
        AppearanceState = ON,
        DisAppearanceState = OFF,
        RESTORE = OFF,
    };

}
