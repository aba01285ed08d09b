/*
 * Publishes the gage's components to remote clients of the object system, then starts the
 * connection. Each component gets a proxy built from the system index and its own numeric ID.
 * Reflect_Proxy exposes a component through the service interface it is given, while the typed
 * proxies wrap specific components. Every proxy is built before the connection is started.
 */
using FObjBase;
using FObjBase.Reflect;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.Server.OBJProxy;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Base.Server;
using LANROTEC.OBJComponents.Server;
using LANROTEC.OBJComponents.Server.OBJProxy;

namespace LANROTEC.Thick.Blowing360.Server.OBJProxy
{
    public class OBJProxy
    {
        /// <summary>
        /// The proxies are only held in locals, and the numeric IDs must not repeat within one
        /// object system.
        /// </summary>
        public OBJProxy(int objsys_idx, TDGage gage)
        {
            var gage1 = gage;

            Reflect_Proxy ofr_gmprofile = new Reflect_Proxy(objsys_idx, 30002, typeof(IBlowingFixProfileService), gage1.profile);
            Initparam_OBJProxy curveparam = new Initparam_OBJProxy(objsys_idx, 30004, gage1.initParam);

            Curve_OBJProxy curveProxy = new Curve_OBJProxy(objsys_idx, 30003, gage1.curve);

            DynArea_OBJProxy mDynArea = new DynArea_OBJProxy(objsys_idx, 30005, gage1.dynArea);

            // The AD proxy also receives the gage's AD2Thick conversion, not just the AD device.
            LanrotecAD_OBJProxy mLanrotecAD = new LanrotecAD_OBJProxy(objsys_idx, 30006, gage1.lanrotecAd, gage1.AD2Thick);

            Fix_OBJProxy mGMFix = new Fix_OBJProxy(objsys_idx, 30007, gage1.gmFix);
            Reflect_Proxy mGMRenZiJia = new Reflect_Proxy(objsys_idx, 30009, typeof(IBlowingFixService), gage1.gmRenZiJiaFix);
            // Shares the detect object owned by the same fix mode that the previous proxy exposes.
            Reflect_Proxy m_renzijia_pdetect =
                new Reflect_Proxy(
                    objsys_idx, 30010, typeof(IBlowingDetectService), gage1.gmRenZiJiaFix.mPDetect);

            Reflect_Proxy mScanWarning = new Reflect_Proxy(objsys_idx, 30011, typeof(IScanWarningService), gage1.scanWarning);
            Reflect_Proxy mHistory = new Reflect_Proxy(objsys_idx, 30012, typeof(IBulkDbService), gage1.bulkDb);
            WarningSystem_OBJProxy mWarning = new WarningSystem_OBJProxy(objsys_idx, 20000, gage1.warning);
            // Unlike the others, this proxy wraps a JsonDist created here rather than a gage
            // member.
            JsonDist_OBJProxy mJsonDist = new JsonDist_OBJProxy(objsys_idx, 10000, new JsonDist());

            // Called last, so every proxy above has already been constructed when the server
            // connection starts on the local endpoint from sysParam.
            mGMRenZiJia.CurrObjSys.Start_Conn_Server(gage1.sysParam.LocalEP);
            
        }

    }
}
