/*
 * Forwards time-grid events from a fix service to object-system clients. The constructor registers
 * a handler, and each event is serialized to JSON and pushed under member 1. No read, write or
 * call handling is overridden here.
 */
using Misc;
using Newtonsoft.Json;
using FObjBase;
using LANROTEC.Thick.Base.IService;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class Fix_OBJProxy : FObj
    {
        #region 内部变量

        IFixService mFix;

        #endregion

        #region 外部接口

        public Fix_OBJProxy(int objsys_idx, uint id, IFixService fix)
            : base(objsys_idx)
        {
            this.ID = id;
            mFix = fix;
            mFix.RegistTimeGridEvent(GM_Fix_TimeGridEvent);
        }

        #endregion

        #region 实现

        /// <summary>
        /// Runs on every event with no deferral through the poll module, so each event produces its
        /// own push.
        /// </summary>
        void GM_Fix_TimeGridEvent(object sender, FixEventArgs e)
        {
            var json = JsonConvert.SerializeObject(e);
            CurrObjSys.PushObjInfoEx(this, 1, json.StringToBytes());
        }

        #endregion
    }
}
