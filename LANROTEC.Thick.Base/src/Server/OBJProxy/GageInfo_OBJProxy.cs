/*
 * Exposes a gage information service to object-system clients as two binary packets and two
 * commands. Changes to Progress, IsRunning or DataOK schedule a state push, and a change to Data
 * schedules a data push. Each push calls GetValue for its member (1 for state, 2 for data) and
 * sends the result under that same number. Writes are accepted but have no effect, and function
 * calls 1 and 2 start and stop the service. The property handler and push_data are virtual, so a
 * derived proxy can change when and how data is pushed.
 */
using LANROTEC.Thick.Base.IService;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.GAGEINFO_OBJ_INTERFACE;
using FObjBase;
using Misc;
using System;
using System.Linq;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class GageInfo_OBJProxy : FObj
    {
        #region 内部变量

        /// <summary>
        /// Keys for the deferred pushes, one per member; they are protected so derived proxies can
        /// reuse them.
        /// </summary>
        protected const int MARKNO_PUSH_STATE = 1;
        protected const int MARKNO_PUSH_DATA = 2;

        #endregion

        #region 外部接口
        protected IGageInfoService mGageInfoService;

        public GageInfo_OBJProxy(int objsys_idx, uint id, IGageInfoService gageInfoService)
            : base(objsys_idx)
        {
            this.ID = id;
            mGageInfoService = gageInfoService;
            mGageInfoService.PropertyChanged += mGageInfoService_PropertyChanged;
        }

        #endregion

        #region 实现

        /// <summary>
        /// Property names are compared exactly; a change to any other property pushes nothing.
        /// </summary>
        protected virtual void mGageInfoService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Progress"
                || e.PropertyName == "IsRunning"
                || e.PropertyName == "DataOK"
                )
            {
                push_state();
            }
            else if (e.PropertyName == "Data")
            {
                push_data();
            }
        }

        /// <summary>
        /// Not virtual, unlike push_data, so a derived class can alter only the data path.
        /// </summary>
        void push_state()
        {
            PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] data;
                    GetValue(null, 0, 1, out data);
                    CurrObjSys.PushObjInfoEx(this, 1, data);
                }, this, MARKNO_PUSH_STATE);
        }

        protected virtual void push_data()
        {
            PollModule.Current.Poll_JustOnce(() =>
            {
                byte[] data;
                GetValue(null, 0, 2, out data);
                CurrObjSys.PushObjInfoEx(this, 2, data);
            }, this, MARKNO_PUSH_DATA);
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            infodata = null;

            switch (memid)
            {
                case 1:
                    {
                        // Serialized with the packet's own ToBytes, not with JSON.
                        var pack = new Pack_State()
                        {
                            progress = mGageInfoService.Progress,
                            ing = mGageInfoService.IsRunning,
                            dataOk = mGageInfoService.DataOK,
                        };

                        infodata = pack.ToBytes();
                    }
                    break;
                case 2:
                    {
                        // ToArray copies the forward and backward sequences at the moment of the
                        // read, so the packet is a snapshot.
                        var pack = new Pack_Data()
                        {
                            posLen = mGageInfoService.PosLen,
                            posOfGrid = mGageInfoService.PosOfGrid,
                            forwData = mGageInfoService.ForwData.ToArray(),
                            backwData = mGageInfoService.BackwData.ToArray(),
                        };
                        infodata = pack.ToBytes();
                    }
                    break;
                // Memid 0 and any other unknown member yield null.
                default:
                    infodata = null;
                    break;
            }
        }

        /// <summary>
        /// Client writes are accepted and ignored for every member.
        /// </summary>
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
        }

        /// <summary>
        /// Function ids other than 1 and 2 are ignored.
        /// </summary>
        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case 1:
                    mGageInfoService.Start();
                    break;
                case 2: mGageInfoService.Stop();
                    break;
            }
        }
        
        #endregion
    }
}
