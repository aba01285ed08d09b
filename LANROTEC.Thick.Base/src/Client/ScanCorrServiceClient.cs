/*
 * Client-side mirror of a remote scan-correction service: it holds state, start parameters, a
 * valid range and two correction groups as change-notifying properties, and sends commands whose
 * payloads are JSON text turned into bytes by Misc.Converter. On connect it subscribes to pushes
 * and then requests nine info items; every reply or push passes through PushInfo, which
 * deserializes the JSON for that id and writes the properties or the group arrays. Enable is
 * written to the server automatically from the PropertyChanged handler, while the valid range goes
 * out only when Apply is called. Start, Smooth and Clear invoke remote functions for one group
 * index.
 */
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.SCANCORR_OBJ_INTERFACE;
using FObjBase;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LANROTEC.Thick.Base.Client
{
    public class ScanCorrServiceClient : FObjServiceClient,IScanCorrService,INotifyPropertyChanged
    {
        /// <summary>
        /// Info ids used for reads and pushes; PushInfo switches on these values, and ENABLE and
        /// VALIDRANGE are also written with SetValueEx.
        /// </summary>
        const ushort PG_IDINFO_SCANCORR_GET_STATE = 1;
        const ushort PG_IDINFO_SCANCORR_ENABLE = 2;
        const ushort PG_IDINFO_SCANCORR_STARTPARAMS = 3;
        const ushort PG_IDINFO_SCANCORR_GROUP_PARAMS = 4;
        const ushort PG_IDINFO_SCANCORR_0_GROUP_FORWDATAS = 5;
        const ushort PG_IDINFO_SCANCORR_0_GROUP_BACKWDATAS = 6;
        const ushort PG_IDINFO_SCANCORR_1_GROUP_FORWDATAS = 7;
        const ushort PG_IDINFO_SCANCORR_1_GROUP_BACKWDATAS = 8;
        const ushort PG_IDINFO_SCANCORR_VALIDRANGE = 9;

        /// <summary>
        /// Function ids passed to CallFunctionEx by Start, Clear and Smooth.
        /// </summary>
        const ushort PG_IDFUNC_SCANCORR_START = 1;
        const ushort PG_IDFUNC_SCANCORR_CLR = 2;
        const ushort PG_IDFUNC_SCANCORR_SMOOTH = 3;

        public ScanCorrServiceClient(uint serviceId) : base(serviceId)
        {
            // Both constructors subscribe, so any Enable change, local or pushed, reaches
            // ScanCorrService_PropertyChanged.
            base.PropertyChanged += ScanCorrService_PropertyChanged;
        }

        public ScanCorrServiceClient(uint serviceId, string connName) : base(serviceId, connName)
        {
            base.PropertyChanged += ScanCorrService_PropertyChanged;
        }

        /// <summary>
        /// Serializes Enable as a JSON boolean and writes it to the ENABLE info. Because PushInfo
        /// also sets Enable through the property, a received value that differs from the current
        /// one is written back as well; an equal value raises no event and sends nothing. Other
        /// property names are ignored here.
        /// </summary>
        private void ScanCorrService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName=="Enable")
            {
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(this.Enable);
                base.CurrObjSys.SetValueEx(this.mConn, this.mServerID, this.ID, PG_IDINFO_SCANCORR_ENABLE, Misc.Converter.StringToBytes(json));
            }
        }

        bool m_Enable;
        public bool Enable
        {
            get { return m_Enable; }
            set
            {
                if (m_Enable == value)
                    return;

                m_Enable = value;
                this.NotifyPropertyChanged("Enable");
            }
        }

        /// <summary>
        /// Both groups are created once and never replaced, so the casts to ScanCorrGroup in
        /// PushInfo always succeed and bindings to Group0 and Group1 stay on the same objects.
        /// </summary>
        public IScanCorrGroup Group0 { get; } = new ScanCorrGroup();
        public IScanCorrGroup Group1 { get; } = new ScanCorrGroup();

        /// <summary>
        /// Progress and Ing are set together from each GET_STATE packet.
        /// </summary>
        int m_Progress;
        public int Progress
        {
            get { return m_Progress; }
            set
            {
                if (m_Progress == value)
                    return;

                m_Progress = value;
                this.NotifyPropertyChanged("Progress");
            }
        }

        bool m_Ing;
        public bool Ing
        {
            get { return m_Ing; }
            set
            {
                if (m_Ing == value)
                    return;

                m_Ing = value;
                this.NotifyPropertyChanged("Ing");
            }
        }

        int m_ScanTimer;
        /// <summary>
        /// ScanTimer and SmoothFactor are received with the start parameters and sent back only
        /// inside Start or Smooth payloads.
        /// </summary>
        public int ScanTimer
        {
            get { return m_ScanTimer; }
            set
            {
                if (m_ScanTimer == value)
                    return;

                m_ScanTimer = value;
                this.NotifyPropertyChanged("ScanTimer");
            }
        }

        int m_SmoothFactor;
        public int SmoothFactor
        {
            get { return m_SmoothFactor; }
            set
            {
                if (m_SmoothFactor == value)
                    return;

                m_SmoothFactor = value;
                this.NotifyPropertyChanged("SmoothFactor");
            }
        }

        /// <summary>
        /// ValidBegin 0 and ValidEnd 8000 are local defaults until the VALIDRANGE reply arrives;
        /// Apply sends whatever these hold at the time.
        /// </summary>
        int m_ValidBegin = 0;
        public int ValidBegin
        {
            get { return m_ValidBegin; }
            set
            {
                if (m_ValidBegin == value)
                    return;

                m_ValidBegin = value;
                this.NotifyPropertyChanged("ValidBegin");
            }
        }

        int m_ValidEnd = 8000;
        public int ValidEnd
        {
            get { return m_ValidEnd; }
            set
            {
                if (m_ValidEnd == value)
                    return;

                m_ValidEnd = value;
                this.NotifyPropertyChanged("ValidEnd");
            }
        }

        /// <summary>
        /// 在第几条格上
        /// </summary>
        int m_PosOfGrid = 10;
        /// <summary>
        /// Filled only from STARTPARAMS; nothing in this class sends it to the server.
        /// </summary>
        public int PosOfGrid
        {
            get
            {
                return m_PosOfGrid;
            }
            set
            {
                if (m_PosOfGrid!=value)
                {
                    m_PosOfGrid = value;
                    this.NotifyPropertyChanged("PosOfGrid");
                }
            }
        }
        /// <summary>
        /// Default of 8000 stays until STARTPARAMS is received; like PosOfGrid, it is never sent.
        /// </summary>
        int m_PosLen = 8000;
        /// <summary>
        /// 格间距（格长度），单位um
        /// </summary>
        public int PosLen
        {
            get
            {
                return m_PosLen;
            }
            set
            {
                if (m_PosLen != value)
                {
                    m_PosLen = value;
                    this.NotifyPropertyChanged("PosLen");
                }
            }
        }

        /// <summary>
        /// 平滑一个组
        /// </summary>
        /// <param name="groupindex"></param>
        public void Smooth(int groupindex)
        {
            //触发一次平滑操作
            Pack_CallStart info = new Pack_CallStart()
            {
                groupindex = groupindex,
                smoothfactor = SmoothFactor,
            };

            // Smooth reuses Pack_CallStart but leaves scantimer unassigned, so the payload carries
            // the group index and the current SmoothFactor, with scantimer at the type's default.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(info);
            this.CurrObjSys.CallFunctionEx(mConn, mServerID, this.ID, PG_IDFUNC_SCANCORR_SMOOTH, Misc.Converter.StringToBytes(json));
        }

        /// <summary>
        /// Sends the current ScanTimer and SmoothFactor with the group index, so those properties
        /// must be set before calling.
        /// </summary>
        public void Start(int groupindex)
        {
            //触发一次扫描矫正操作
            Pack_CallStart info = new Pack_CallStart()
            {
                scantimer = ScanTimer,
                groupindex = groupindex,
                smoothfactor = SmoothFactor,
            };

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(info);

            this.CurrObjSys.CallFunctionEx(mConn, mServerID, this.ID, PG_IDFUNC_SCANCORR_START, Misc.Converter.StringToBytes(json));
        }

        /// <summary>
        /// 清除一个组数据
        /// </summary>
        /// <param name="groupindex">扫描组目标</param>
        public void Clear(int groupindex)
        {
            // Only the group index is sent, wrapped in its own request type.
            Pack_ClearRequest info = new Pack_ClearRequest()
            {
                groupindex = groupindex,
            };

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(info);

            this.CurrObjSys.CallFunctionEx(mConn, mServerID,this.ID, PG_IDFUNC_SCANCORR_CLR, Misc.Converter.StringToBytes(json));
        }

        /// <summary>
        /// Writes only the valid range; Enable goes out on its own through the PropertyChanged
        /// handler, and scan and smooth settings travel with Start and Smooth.
        /// </summary>
        public void Apply()
        {
            Pack_ValidRange valid = new Pack_ValidRange();

            valid.begin = ValidBegin;
            valid.end = ValidEnd;

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(valid);

            this.CurrObjSys.SetValueEx(mConn, this.mServerID, this.ID, PG_IDINFO_SCANCORR_VALIDRANGE, Misc.Converter.StringToBytes(json));
        }

        /// <summary>
        /// 接收连接状态发生改变的通知
        /// </summary>
        /// <param name="from"></param>
        public override void ConnectNotify(IFConn from)
        {
            base.ConnectNotify(from);
            if (from.IsConnected)
            {
                // Pushes are subscribed before the nine reads are sent.
                this.CurrObjSys.SenseConfigEx(mConn, mServerID, this.ID, uint.MaxValue, SENSE_CONFIG.SC_ADDSENSE);
                //获取扫描状态
                this.CurrObjSys.GetValueEx(mConn, this.mServerID, this.ID, PG_IDINFO_SCANCORR_GET_STATE);

                //获取是否启用了扫描矫正
                this.CurrObjSys.GetValueEx(mConn, this.mServerID, this.ID,PG_IDINFO_SCANCORR_ENABLE);

                //获取扫描参数
                this.CurrObjSys.GetValueEx(mConn, this.mServerID, this.ID, PG_IDINFO_SCANCORR_STARTPARAMS);

                //获取了两个组的信息
                this.CurrObjSys.GetValueEx(mConn, this.mServerID, this.ID, PG_IDINFO_SCANCORR_GROUP_PARAMS);

                //获取第一个组的数据（前向）
                this.CurrObjSys.GetValueEx(mConn, this.mServerID, this.ID, PG_IDINFO_SCANCORR_0_GROUP_FORWDATAS);

                //获取第一个组的数据（后向）
                this.CurrObjSys.GetValueEx(mConn, this.mServerID, this.ID, PG_IDINFO_SCANCORR_0_GROUP_BACKWDATAS);

                //获取第二个组的数据（前向）
                this.CurrObjSys.GetValueEx(mConn, this.mServerID, this.ID, PG_IDINFO_SCANCORR_1_GROUP_FORWDATAS);

                //获取第二个组的数据（后向）
                this.CurrObjSys.GetValueEx(mConn, this.mServerID, this.ID, PG_IDINFO_SCANCORR_1_GROUP_BACKWDATAS);

                //获取扫描有效范围
                this.CurrObjSys.GetValueEx(mConn, this.mServerID, this.ID, PG_IDINFO_SCANCORR_VALIDRANGE);
            }
        }


        /// <summary>
        /// 接收属性值推送:点对点
        /// </summary>
        /// <param name="from"></param>
        /// <param name="srcid"></param>
        /// <param name="memid"></param>
        /// <param name="infodata"></param>
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            // Point-to-point replies are handed to PushInfo, so both paths share one decoder keyed
            // by info id.
            PushInfo(from,srcid, memid, infodata);
        }

        /// <summary>
        /// 接收属性值推送：多播的异步操作推送
        /// </summary>
        /// <param name="from"></param>
        /// <param name="srcid"></param>
        /// <param name="infoid"></param>
        /// <param name="infodata"></param>
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // Each case reads infodata as a JSON string and deserializes it into the type expected
            // for that id; ids outside the nine handled ones are ignored. Malformed JSON makes
            // JsonConvert throw before any property in that case is set.
            switch (infoid)
            {
                case PG_IDINFO_SCANCORR_GET_STATE:
                    {
                        string json = Misc.Converter.BytesToString(infodata);

                        Pack_GetState info = Newtonsoft.Json.JsonConvert.DeserializeObject<Pack_GetState>(json);

                        this.Progress = info.progress;
                        this.Ing = info.ing;
                    }
                    break;
                case PG_IDINFO_SCANCORR_ENABLE:
                    {
                        string json = Misc.Converter.BytesToString(infodata);
                        bool enable = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(json);
                        // Setting Enable here fires the handler that writes the value back to the
                        // server when it differs.
                        this.Enable = enable;
                    }
                    break;
                case PG_IDINFO_SCANCORR_STARTPARAMS:
                    {
                        string json = Misc.Converter.BytesToString(infodata);
                        // Start parameters also carry the grid position and length, which this
                        // class receives but never sends.
                        Pack_StartParams info = Newtonsoft.Json.JsonConvert.DeserializeObject<Pack_StartParams>(json);
                        this.SmoothFactor = info.smoothfactor;
                        this.ScanTimer = info.scantimer;
                        this.PosOfGrid = info.posofgrid;
                        this.PosLen = info.poslen;
                    }
                    break;
                case PG_IDINFO_SCANCORR_GROUP_PARAMS:
                    {
                        string json = Misc.Converter.BytesToString(infodata);
                        Pack_GroupParams info = Newtonsoft.Json.JsonConvert.DeserializeObject<Pack_GroupParams>(json);
                        // Only each group's average AD comes from this packet; the group arrays
                        // arrive under their own ids.
                        this.Group0.AvgAD = info.avgad0;
                        this.Group1.AvgAD = info.avgad1;
                    }
                    break;
                case PG_IDINFO_SCANCORR_0_GROUP_FORWDATAS:
                    {
                        string json = Misc.Converter.BytesToString(infodata);
                        // Group0 is always a ScanCorrGroup, so the cast is never null; the
                        // deserialized list is passed on as received.
                        List<int> info = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(json);
                        (Group0 as ScanCorrGroup).UpdateForwDatas(info);
                        break;
                    }
                case PG_IDINFO_SCANCORR_0_GROUP_BACKWDATAS:
                    {
                        string json = Misc.Converter.BytesToString(infodata);
                        List<int> info = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(json);
                        (Group0 as ScanCorrGroup).UpdateBackwDatas(info);
                        break;
                    }
                case PG_IDINFO_SCANCORR_1_GROUP_FORWDATAS:
                    {
                        string json = Misc.Converter.BytesToString(infodata);
                        List<int> info = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(json);
                        (Group1 as ScanCorrGroup).UpdateForwDatas(info);
                        break;
                    }
                case PG_IDINFO_SCANCORR_1_GROUP_BACKWDATAS:
                    {
                        string json = Misc.Converter.BytesToString(infodata);
                        List<int> info = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(json);
                        (Group1 as ScanCorrGroup).UpdateBackwDatas(info);
                        break;
                    }
                case PG_IDINFO_SCANCORR_VALIDRANGE:
                    {
                        string json = Misc.Converter.BytesToString(infodata);
                        // Range values go through the setters, so an unchanged range raises no
                        // PropertyChanged.
                        Pack_ValidRange info = Newtonsoft.Json.JsonConvert.DeserializeObject<Pack_ValidRange>(json);
                        this.ValidBegin = info.begin;
                        this.ValidEnd = info.end;
                        break;
                    }
                default:
                    break;
            }
        }
    }
}
