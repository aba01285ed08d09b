/*
 * Exposes the gage's feedback, heat buffer, heat cell, history database and warning objects on
 * object system objsys_idx, each under its own id from OBJ_INTERFACE_ID, then starts a listener on
 * every local address at gage.mSysParam.OBJ_Port. The listener is started through the feedback
 * proxy's object system, and only the feedback id is passed in the id array.
 */
using LANROTEC.ZALBETO.Server.Model;
using System.Net;
using System.Linq;
using FObjBase;
using LANROTEC.OBJComponents.Server.OBJProxy;
using FObjBase.Reflect;
using LANROTEC.ZALBETO.IService;

namespace LANROTEC.ZALBETO.Server.OBJProxy
{
    public class OBJProxy
    {
        public OBJProxy(int objsys_idx, TDGage gage)
        {
            TDGage _gage = (TDGage)gage;
            //构建接口对象列表
            Reflect_Proxy obj_feedback = new Reflect_Proxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.FEEDBACK_ID, typeof(IFeedbackHeatService), _gage.mfeedback);
            // The heat buffer and heat cell are reached through mfeedback, so gage.mfeedback must
            // already exist.
            Reflect_Proxy obj_feedbackbuf = new Reflect_Proxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.HEATBUF_ID, typeof(IHeatBufService), _gage.mfeedback.mHeatBuf);
            Reflect_Proxy obj_heatcell = new Reflect_Proxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.HEATCELL_ID, typeof(IHeatCellService), _gage.mfeedback.mHeatCell);
            Reflect_Proxy obj_BulkDb = new Reflect_Proxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.BULKDB_ID, typeof(IBulkDbService), _gage.historyDb);
            // The warning object uses its own proxy type instead of Reflect_Proxy.
            WarningSystem_OBJProxy warning_proxy = new WarningSystem_OBJProxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE_ID.WARNING_OBJ_ID, _gage.warning);
            //启动监听对象系统通道
            obj_feedback.CurrObjSys.Start_Conn_Server(new IPEndPoint(IPAddress.Any, gage.mSysParam.OBJ_Port), new uint[] { obj_feedback.ID });
        }
        

    }
}
