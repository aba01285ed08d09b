/*
 * Publishes the parts of a TDGage over the object system at index objsys_idx. Each part gets a
 * proxy built from an ID in OBJ_INTERFACE_ID and the gage member it serves: some use dedicated
 * proxy classes, and the rest use Reflect_Proxy, which also takes the service interface type. The
 * twelve proxies are held only in local variables, so the constructor keeps no reference to them.
 * The server connection is started last, once every proxy exists.
 */
using LANROTEC.Thick.Base.Server.OBJProxy;
using FObjBase.Reflect;
using LANROTEC.OBJComponents.Server.OBJProxy;

namespace LANROTEC.Thick.Blowing.Server.OBJProxy
{
    public class OBJProxy
    {
        public OBJProxy(int objsys_idx, TDGage gage)
        {
            var g = gage;
            Reflect_Proxy bulk = new Reflect_Proxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.BFPROFILE_ID, typeof(IService.IBlowingFixProfileService), g.profile);
            Curve_OBJProxy curve = new Curve_OBJProxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.CURVE_ID, g.curve);
            Initparam_OBJProxy initparam = new Initparam_OBJProxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.INITPARAM_ID, g.initParam);
            DynArea_OBJProxy dynarea = new DynArea_OBJProxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.DYNAREA_ID, g.dynArea);
            // The AD proxy is given two gage members, the AD source and its AD-to-thickness
            // conversion.
            LanrotecAD_OBJProxy flyad = new LanrotecAD_OBJProxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.FLYAD_ID, g.lanrotecAd, g.AD2Thick);
            Fix_OBJProxy fix = new Fix_OBJProxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.FIX_ID, g.gmFix);
            Reflect_Proxy blowing_fix = new Reflect_Proxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.RENZIJIA_ID, typeof(IService.IBlowingFixService), g.gmRenZiJiaFix);
            // Serves an object reached through gmRenZiJiaFix, so that member must be set before
            // this line runs.
            Reflect_Proxy blowing_detect = new Reflect_Proxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.BDETECT_ID, typeof(IService.IBlowingDetectService), g.gmRenZiJiaFix.mPDetect);
            Reflect_Proxy scanwarning = new Reflect_Proxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.SCANWARNING_ID, typeof(IService.IScanWarningService), g.scanWarning);
            Reflect_Proxy bulkDb = new Reflect_Proxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.BULKDB_ID, typeof(IService.IBulkDbService), g.bulkDb);
            WarningSystem_OBJProxy warning = new WarningSystem_OBJProxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.WARNING_OBJ_ID, g.warning);
            // Unlike the others, this proxy serves a newly created JsonDist instance rather than a
            // gage member.
            JsonDist_OBJProxy jsondist = new JsonDist_OBJProxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.JSONDIST_OBJ_ID, new LANROTEC.OBJComponents.Server.JsonDist());
            // Starts the connection at sysParam.LocalEP only after all proxies above have been
            // constructed, reaching the object system through blowing_fix.
            blowing_fix.CurrObjSys.Start_Conn_Server(g.sysParam.LocalEP);
        }
    }
}
