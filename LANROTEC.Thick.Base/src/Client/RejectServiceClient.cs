/*
 * Mirrors a remote reject service's settings and result arrays as change-notifying properties,
 * exchanging binary Pack_* packets through the base object system. When the connection comes up,
 * ConnectNotify requests each of the five members and then subscribes to pushes. Replies and
 * multicast pushes both end in PushGetValue, which parses the packet for that member id and copies
 * its fields into the properties, raising PropertyChanged only for scalar values that differ.
 * Apply is the only path back to the server and sends just the parameter set; the position values
 * and the three arrays are only ever filled from the server.
 */
using LANROTEC.Thick.Base.IService;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.REJECT_OBJ_INTERFACE;
using FObjBase;
using System.ComponentModel;
using System.Linq;

namespace LANROTEC.Thick.Base.Client
{
    public class RejectServiceClient : FObjServiceClient, IRejectService, INotifyPropertyChanged
    {
        /// <summary>
        /// Member ids shared with the server; PushGetValue switches on the same values, so each
        /// must match what the server sends under that id.
        /// </summary>
        const ushort IDMEM_REJECTSERVICE_ENABLE = 1;
        const ushort IDMEM_REJECTSERVICE_POSINFO = 2;
        const ushort IDMEM_REJECTSERVICE_FILTER_DATAS = 3;
        const ushort IDMEM_REJECTSERVICE_REJECTED_DATAS = 4;
        const ushort IDMEM_REJECTSERVICE_SIGMAED_DATAS = 5;

        public RejectServiceClient(uint id) : base(id)
        {

        }

        public RejectServiceClient(uint serviceId, string connName) : base(serviceId, connName)
        {
        }

        /// <summary>
        /// Packs every parameter property into one Pack_Params and writes it under member 1, the
        /// same id that PushGetValue parses as Pack_Params, so reading and writing the parameters
        /// use one member. Setting the properties alone transmits nothing; Apply must be called
        /// afterwards.
        /// </summary>
        public void Apply()
        {
                Pack_Params data = new Pack_Params();
                data.enable = Enable;
                data.threshold_ratio = ThresholdRatio;
                data.ispercent = IsPercent;
                data.psigma = PSigma;
                data.sigma = Sigma;
                data.range1 = Range1;
                data.range2 = Range2;

                this.CurrObjSys.SetValueEx(mConn, this.mServerID, this.ID,
                    IDMEM_REJECTSERVICE_ENABLE, data.ToBytes());
        }

        bool m_Enable;
        public bool Enable
        {
            get { return m_Enable; }
            set
            {
                // Equal values return early and raise no PropertyChanged, so a push that repeats
                // the current parameters does not disturb listeners.
                if (m_Enable == value)
                    return;

                m_Enable = value;
                this.NotifyPropertyChanged("Enable");
            }
        }

        double m_ThresholdRatio;
        public double ThresholdRatio
        {
            get { return m_ThresholdRatio; }
            set
            {
                // Exact double comparison: any difference, however small, counts as a change and
                // notifies.
                if (m_ThresholdRatio == value)
                    return;

                m_ThresholdRatio = value;
                this.NotifyPropertyChanged("ThresholdRatio");
            }
        }

        bool m_IsPercent;
        public bool IsPercent
        {
            get { return m_IsPercent; }
            set
            {
                if (m_IsPercent == value)
                    return;

                m_IsPercent = value;
                this.NotifyPropertyChanged("IsPercent");
            }
        }

        double m_PSigma;
        public double PSigma
        {
            get { return m_PSigma; }
            set
            {
                if (m_PSigma == value)
                    return;

                m_PSigma = value;
                this.NotifyPropertyChanged("PSigma");
            }
        }

        int m_Sigma;
        public int Sigma
        {
            get { return m_Sigma; }
            set
            {
                if (m_Sigma == value)
                    return;

                m_Sigma = value;
                this.NotifyPropertyChanged("Sigma");
            }
        }

        int m_Range1;
        public int Range1
        {
            get { return m_Range1; }
            set
            {
                if (m_Range1 == value)
                    return;

                m_Range1 = value;
                this.NotifyPropertyChanged("Range1");
            }
        }

        int m_Range2;
        public int Range2
        {
            get { return m_Range2; }
            set
            {
                if (m_Range2 == value)
                    return;

                m_Range2 = value;
                this.NotifyPropertyChanged("Range2");
            }
        }

        int[] m_FilterDatas;
        public int[] FilterDatas
        {
            get { return m_FilterDatas; }
            set
            {
                // The array setters do no equality check, so every accepted push raises
                // PropertyChanged even if the contents are the same.
                m_FilterDatas = value;
                this.NotifyPropertyChanged("FilterDatas");
            }
        }

        int[] m_RejectDatas;
        public int[] RejectDatas
        {
            get { return m_RejectDatas; }
            set
            {
                m_RejectDatas = value;
                this.NotifyPropertyChanged("RejectDatas");
            }
        }

        int[] m_SigmaDatas;
        public int[] SigmaDatas
        {
            get { return m_SigmaDatas; }
            set
            {
                m_SigmaDatas = value;
                this.NotifyPropertyChanged("SigmaDatas");
            }
        }

        /// <summary>
        /// Defaults of 10 and 8900 apply until the first POSINFO packet is parsed after connecting.
        /// </summary>
        int m_PosOfGrid = 10;
        public int PosOfGrid
        {
            get { return m_PosOfGrid; }
            set
            {
                if (m_PosOfGrid == value)
                    return;

                m_PosOfGrid = value;
                this.NotifyPropertyChanged("PosOfGrid");
            }
        }

        int m_PosLen = 8900;
        public int PosLen
        {
            get { return m_PosLen; }
            set
            {
                if (m_PosLen == value)
                    return;

                m_PosLen = value;
                this.NotifyPropertyChanged("PosLen");
            }
        }

        int m_Target;
        public int Target
        {
            get { return m_Target; }
            set
            {
                if (m_Target == value)
                    return;

                m_Target = value;
                this.NotifyPropertyChanged("Target");
            }
        }


        /// <summary>
        /// 接收连接状态发生改变的通知
        /// </summary>
        /// <param name="from"></param>
        public override void ConnectNotify(FObjBase.IFConn from)
        {
            base.ConnectNotify(from);

            // Requests are only issued on connect; on disconnect the properties keep their last
            // received values.
            if(from.IsConnected)
            {
                // The reads return nothing used here; each value is applied when its data comes
                // back through PushGetValue.
                this.CurrObjSys.GetValueEx(mConn, this.mServerID,
                    this.ID, IDMEM_REJECTSERVICE_ENABLE);
                this.CurrObjSys.GetValueEx(mConn, this.mServerID,
                    this.ID, IDMEM_REJECTSERVICE_POSINFO);
                this.CurrObjSys.GetValueEx(mConn, this.mServerID,
                    this.ID, IDMEM_REJECTSERVICE_FILTER_DATAS);
                this.CurrObjSys.GetValueEx(mConn, this.mServerID,
                    this.ID, IDMEM_REJECTSERVICE_REJECTED_DATAS);
                this.CurrObjSys.GetValueEx(mConn, this.mServerID,
                    this.ID, IDMEM_REJECTSERVICE_SIGMAED_DATAS);

                // Registers for pushes on this object with a mask of uint.MaxValue after the
                // initial reads, so later server-side changes arrive through PushInfo.
                this.CurrObjSys.SenseConfigEx(mConn, this.mServerID, this.ID, uint.MaxValue, FObjBase.SENSE_CONFIG.SC_ADDSENSE);
            }
        }

        /// <summary>
        /// 接收属性值推送:点对点
        /// </summary>
        /// <param name="from"></param>
        /// <param name="srcid"></param>
        /// <param name="memid"></param>
        /// <param name="infodata"></param>
        public override void PushGetValue(FObjBase.IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            // Unknown member ids fall to default and are ignored; a packet that fails TryParse is
            // dropped and leaves every property unchanged.
            switch (memid)
            {
                case IDMEM_REJECTSERVICE_ENABLE:
                    Pack_Params info_enable = new Pack_Params();
                    if (info_enable.TryParse(infodata))
                    {
                        // Each field passes through its setter, so listeners get one
                        // PropertyChanged per changed field, in this order.
                        this.Enable = info_enable.enable;
                        this.ThresholdRatio = info_enable.threshold_ratio;
                        this.IsPercent = info_enable.ispercent;
                        this.PSigma = info_enable.psigma;
                        this.Sigma = info_enable.sigma;
                        this.Range1 = info_enable.range1;
                        this.Range2 = info_enable.range2;
                    }
                    break;
                case IDMEM_REJECTSERVICE_POSINFO:
                    Pack_PosInfo info_posinfo = new Pack_PosInfo();
                    if (info_posinfo.TryParse(infodata))
                    {
                        // Position info is read-only from this side: Apply never sends these three
                        // values.
                        this.PosOfGrid = info_posinfo.posofgrid;
                        this.PosLen = info_posinfo.poslen;
                        this.Target = info_posinfo.target;

                    }
                    break;
                case IDMEM_REJECTSERVICE_FILTER_DATAS:
                    Pack_Data info_filterdatas = new Pack_Data();

                    if (info_filterdatas.TryParse(infodata))
                    {
                        // Clone gives FilterDatas its own array, so it does not share storage with
                        // the parsed packet.
                        this.FilterDatas = (int[])info_filterdatas.data.Clone();
                    }
                    break;
                case IDMEM_REJECTSERVICE_REJECTED_DATAS:
                    Pack_Data info_rejecteddatas = new Pack_Data();
                    if(info_rejecteddatas.TryParse(infodata))
                        {
                        // Same copy-on-receive as FilterDatas; each push replaces the whole array
                        // rather than updating it in place.
                        this.RejectDatas = (int[])info_rejecteddatas.data.Clone();
                    }
                    break;
                case IDMEM_REJECTSERVICE_SIGMAED_DATAS:
                    Pack_Data info_sigmadatas = new Pack_Data();
                    if(info_sigmadatas.TryParse(infodata))
                        {
                        this.SigmaDatas = (int[])info_sigmadatas.data.Clone();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 接收属性值推送：多播的异步操作推送
        /// </summary>
        /// <param name="from"></param>
        /// <param name="srcid"></param>
        /// <param name="infoid"></param>
        /// <param name="infodata"></param>
        public override void PushInfo(FObjBase.IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // Multicast pushes use the same member ids, so they share the point-to-point handler.
            PushGetValue(from, srcid,infoid , infodata);
        }
    }
}
