/*
 * Mirrors the server's password object on the client as two lists, password entries and UI-level
 * entries. On connect it subscribes and then requests member 1. Replies and pushes both end in
 * PushInfo, which deserializes the JSON and replaces both lists outright. Apply serializes the
 * current lists and writes them to member 1.
 */
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using FObjBase;
using Misc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.Thick.Base.Client
{
    public class PasswordServiceClient : FObjServiceClient, IPasswordService
    {
        public PasswordServiceClient(uint serviceId) : base(serviceId)
        {
        }

        public PasswordServiceClient(uint serviceId, string connName) : base(serviceId, connName)
        {
        }
        #region property

        /// <summary>
        /// This setter has no equality check, so every assignment raises PropertyChanged, including
        /// the whole-list replacement done in PushInfo. Adding or removing items inside the list
        /// raises nothing, but Apply still sends the changed contents.
        /// </summary>
        private List<PasswordCell> _PWs=new List<PasswordCell>();
        public List<PasswordCell> PWs
        {
            get { return _PWs; }
            set
            {
                _PWs = value;
                NotifyPropertyChanged("PWs");
            }
        }

        private List<UiLvCell> _UiLvs = new List<UiLvCell>();
        public List<UiLvCell> UiLvs
        {
            get { return _UiLvs; }
            set
            {
                _UiLvs = value;
                NotifyPropertyChanged("UiLvs");
            }
        }


        #endregion


        #region 接口

        public void Apply()
        {
            var cell = new PASSWORD_OBJ_INTERFACE.Pack_Params
            {
                PWs = PWs,
                UiLvs = UiLvs,
            };
            string strjson = Newtonsoft.Json.JsonConvert.SerializeObject(cell);
            CurrObjSys.SetValueEx(mConn, mServerID, ID, 1, Misc.Converter.StringToBytes(strjson));
        }

        #endregion

        /// <summary>
        /// Subscribes before reading, the reverse of the initialisation-parameter client. The data
        /// lives in member 1, not member 0.
        /// </summary>
        public override void ConnectNotify(IFConn @from)
        {
            base.ConnectNotify(from);
            if (from.IsConnected)
            {
                //订阅值
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, 0);

                //获取值
                CurrObjSys.GetValueEx(mConn, mServerID, ID, 1);
            }
        }

        public override void PushGetValue(IFConn @from, uint srcid, ushort memid, byte[] infodata)
        {
            PushInfo(from, srcid, memid, infodata);
        }

        /// <summary>
        /// Only member 1 is handled. Both lists are replaced rather than merged, so local edits
        /// that have not been applied are lost when a reply or push arrives.
        /// </summary>
        public override void PushInfo(IFConn @from, uint srcid, ushort infoid, byte[] infodata) 
        {
            switch (infoid)
            {
                //密码
                case 1:
                    string strjson = Misc.Converter.BytesToString(infodata);
                    var param = Newtonsoft.Json.JsonConvert.DeserializeObject<PASSWORD_OBJ_INTERFACE.Pack_Params>(strjson);
                    PWs = param.PWs;
                    UiLvs = param.UiLvs;
                    break;
                default:
                    break;
            }
        }
    }
}
