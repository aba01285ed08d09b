/*
 * Keeps a client-side copy of a remote initialisation-parameter object and syncs it both ways as
 * JSON. On connect it reads member 0 and then subscribes; replies and later pushes both reach
 * PushGetValue, which deserializes the payload and copies its fields into the properties. Each
 * property setter raises a change notification only when the value actually differs, so a refresh
 * that changes nothing stays silent. Apply works the other way: it packs the current property
 * values into a Pack_Params, serializes it with Json.NET and writes it to member 0.
 */
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using FObjBase;
using Misc;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace LANROTEC.Thick.Base.Client
{
    /// <summary>
    /// Implements IInitParamService on top of FObjServiceClient, from which mConn, mServerID, ID,
    /// CurrObjSys and NotifyPropertyChanged are inherited.
    /// </summary>
    public class InitParamServiceClient : FObjServiceClient, IInitParamService
    {
        public InitParamServiceClient(uint id)
            : base(id)
        {
        }

        public InitParamServiceClient(uint serviceId, string connName) : base(serviceId, connName)
        {
        }

        #region property
        /// <summary>
        /// The initial values in these fields hold only until the first member-0 reply reaches
        /// PushGetValue, which overwrites them.
        /// </summary>
        private int mPosLength = 8900;
        public int PosLength
        {
            get { return mPosLength; }
            set
            {
                // Equality guard: assigning the value already held returns early, so no
                // PropertyChanged is raised. Bound views are therefore woken only by real changes,
                // including changes that arrive from the server.
                if (mPosLength == value) return;
                mPosLength = value;
                NotifyPropertyChanged("PosLength");
            }
        }

        private int mAutoOrgInterval = 30;
        public int AutoOrgInterval
        {
            get { return mAutoOrgInterval; }
            set
            {
                if (mAutoOrgInterval == value) return;
                mAutoOrgInterval = value;
                NotifyPropertyChanged("AutoOrgInterval");
            }
        }

        private int mPosOfGrid = 10;
        public int PosOfGrid
        {
            get { return mPosOfGrid; }
            set
            {
                if (mPosOfGrid == value) return;
                mPosOfGrid = value;
                NotifyPropertyChanged("PosOfGrid");
            }
        }

        private bool mIsTimeGridAdvEnabled = false;
        public bool IsTimeGridAdvEnabled
        {
            get { return mIsTimeGridAdvEnabled; }
            set
            {
                if (mIsTimeGridAdvEnabled == value) return;
                mIsTimeGridAdvEnabled = value;
                NotifyPropertyChanged("IsTimeGridAdvEnabled");
            }
        }

        private int mADLag = 0;
        public int ADLag
        {
            get { return mADLag; }
            set
            {
                if (mADLag == value) return;
                mADLag = value;
                NotifyPropertyChanged("ADLag");
            }
        }

        private double mEncoder1_mmpp = 0.1;
        public double Encoder1_mmpp
        {
            get { return mEncoder1_mmpp; }
            set
            {
                // Doubles are compared exactly, so 0.1 against 0.1000000001 counts as a change and
                // raises a notification.
                if (mEncoder1_mmpp == value) return;
                mEncoder1_mmpp = value;
                NotifyPropertyChanged("Encoder1_mmpp");
            }
        }

        private double mSpeed1Scale = 1.0;
        public double Speed1Scale
        {
            get { return mSpeed1Scale; }
            set
            {
                if (mSpeed1Scale == value) return;
                mSpeed1Scale = value;
                NotifyPropertyChanged("Speed1Scale");
            }
        }

        /// <summary>
        /// The FilmVSRC and DATAVALIDSRC enum properties follow the same guarded pattern. Their
        /// values travel in the JSON exactly as Json.NET writes and reads enums.
        /// </summary>
        private FilmVSRC mFilmVSrc = FilmVSRC.ROUND;
        public FilmVSRC FilmVSrc
        {
            get { return mFilmVSrc; }
            set
            {
                if (mFilmVSrc == value) return;
                mFilmVSrc = value;
                NotifyPropertyChanged("FilmVSrc");
            }
        }

        private int mFilmVThreshold = 5;
        public int FilmVThreshold
        {
            get { return mFilmVThreshold; }
            set
            {
                if (mFilmVThreshold == value) return;
                mFilmVThreshold = value;
                NotifyPropertyChanged("FilmVThreshold");
            }
        }

        private double mEncoder2_mmpp = 0.1;
        public double Encoder2_mmpp
        {
            get { return mEncoder2_mmpp; }
            set
            {
                if (mEncoder2_mmpp == value) return;
                mEncoder2_mmpp = value;
                NotifyPropertyChanged("Encoder2_mmpp");
            }
        }

        private float mEncoder2_comp = 1.0f;
        public float Encoder2_comp
        {
            get { return mEncoder2_comp; }
            set
            {
                if (mEncoder2_comp == value) return;
                mEncoder2_comp = value;
                NotifyPropertyChanged("Encoder2_comp");
            }
        }

        private double mMmOfR = 314.0;
        public double MmOfR
        {
            get { return mMmOfR; }
            set
            {
                if (mMmOfR == value) return;
                mMmOfR = value;
                NotifyPropertyChanged("MmOfR");
            }
        }
        private DATAVALIDSRC mDataValidSrc = DATAVALIDSRC.VALID;
        public DATAVALIDSRC DataValidSrc
        {
            get { return mDataValidSrc; }
            set
            {
                if (mDataValidSrc == value) return;
                mDataValidSrc = value;
                NotifyPropertyChanged("DataValidSrc");
            }
        }
        private bool mAutoF1F3 = false;
        public bool AutoF1F3
        {
            get { return mAutoF1F3; }
            set
            {
                if (mAutoF1F3 == value) return;
                mAutoF1F3 = value;
                NotifyPropertyChanged("AutoF1F3");
            }
        }

        /// <summary>
        /// 探伤前延迟时间（s）
        /// </summary>
        private int mReStartDelay = 5;
        public int ReStartDelay
        {
            get { return mReStartDelay; }
            set
            {
                if (mReStartDelay == value) return;
                mReStartDelay = value;
                NotifyPropertyChanged("ReStartDelay");
            }
        }
        #endregion
        private uint mVScan = 8000;
        public uint VScan
        {
            get { return mVScan; }
            set
            {
                if (mVScan == value) return;
                mVScan = value;
                NotifyPropertyChanged("VScan");
            }
        }

        private uint mVJOG = 5000;
        public uint VJOG
        {
            get { return mVJOG; }
            set
            {
                if (mVJOG == value) return;
                mVJOG = value;
                NotifyPropertyChanged("VJOG");
            }
        }

        private uint mVAccuracy = 3000;
        public uint VAccuracy
        {
            get { return mVAccuracy; }
            set
            {
                if (mVAccuracy == value) return;
                mVAccuracy = value;
                NotifyPropertyChanged("VAccuracy");
            }
        }

        private uint mSVelocity = 500;
        public uint SVelocity
        {
            get { return mSVelocity; }
            set
            {
                if (mSVelocity == value) return;
                mSVelocity = value;
                NotifyPropertyChanged("SVelocity");
            }
        }

        private uint mATime = 200;
        public uint ATime
        {
            get { return mATime; }
            set
            {
                if (mATime == value) return;
                mATime = value;
                NotifyPropertyChanged("ATime");
            }
        }

        private uint mDTime = 200;
        public uint DTime
        {
            get { return mDTime; }
            set
            {
                if (mDTime == value) return;
                mDTime = value;
                NotifyPropertyChanged("DTime");
            }
        }

        private uint mHVelocity1 = 5000;
        public uint HVelocity1
        {
            get { return mHVelocity1; }
            set
            {
                if (mHVelocity1 == value) return;
                mHVelocity1 = value;
                NotifyPropertyChanged("HVelocity1");
            }
        }

        private uint mHVelocity2 = 1000;
        public uint HVelocity2
        {
            get { return mHVelocity2; }
            set
            {
                if (mHVelocity2 == value) return;
                mHVelocity2 = value;
                NotifyPropertyChanged("HVelocity2");
            }
        }

        /// <summary>
        /// This field and the two below have no initializer. Until the first reply they are false,
        /// 0 and null.
        /// </summary>
        private bool mHasProfileSample;
        public bool HasProfileSample
        {
            get { return mHasProfileSample; }
            set
            {
                if (mHasProfileSample == value) return;
                mHasProfileSample = value;
                NotifyPropertyChanged("HasProfileSample");
            }
        }
        private bool mHasHold;
        public bool HasHold
        {
            get { return mHasHold; }
            set { if (mHasHold == value) return;
                mHasHold = value;
                NotifyPropertyChanged("HasHold");
            }
        }
        private int mDBKeepMonth;
        public int DBKeepMonth
        {
            get { return mDBKeepMonth; }
            set
            {
                if (mDBKeepMonth == value) return;
                mDBKeepMonth = value;
                NotifyPropertyChanged("DBKeepMonth");
            }
        }
        private string mDbPath; 
        public string DbPath
        {
            get { return mDbPath; }
            set
            {
                // Ordinal comparison treats two nulls as equal, so a null from the server over the
                // initial null raises nothing. A case-only difference, such as "Data" against
                // "data", still counts as a change.
                if (string.Equals(mDbPath, value, StringComparison.Ordinal)) return;
                mDbPath = value;
                NotifyPropertyChanged("DbPath");
            }
        }
        #region 接口
        /// <summary>
        /// Snapshots the current property values into a new Pack_Params and writes it to member 0,
        /// the same member ConnectNotify reads. It does not itself modify any local property.
        /// </summary>
        public void Apply()
        {
            var cell = new INITPARAM_OBJ_INTERFACE.Pack_Params
            {
                poslength = PosLength,
                auto_org_interval = AutoOrgInterval,
                isTimeGridAdvEnabled = IsTimeGridAdvEnabled,
                adlag = ADLag,
                encoder1_mmpp = Encoder1_mmpp,
                speed1scale = Speed1Scale,
                filmVSrc = FilmVSrc,
                filmVThreshold = FilmVThreshold,
                encoder2_mmpp = Encoder2_mmpp,
                mmOfR = MmOfR,
                encoder2_comp=Encoder2_comp,
                data_valid_src = DataValidSrc,
                autof1f3 = AutoF1F3,
                restartDelay = ReStartDelay,
                vscan = VScan,
                vjog = VJOG,
                vaccuracy = VAccuracy,
                svelocity = SVelocity,
                atime = ATime,
                dtime = DTime,
                hvelocity1 = HVelocity1,
                hvelocity2 = HVelocity2,
                hasProfileSample = HasProfileSample,
                hasHold = HasHold,
                dBKeepMonth=DBKeepMonth,
                dbPath=DbPath,
            };
            // The JSON field names come from Pack_Params, so both ends must share that type's
            // layout for PushGetValue to read the payload back.
            string strjsoninitparam = Newtonsoft.Json.JsonConvert.SerializeObject(cell);
            // Misc.Converter.StringToBytes produces the bytes here, and PushGetValue decodes them
            // with BytesToString, so the two must agree on encoding.
            CurrObjSys.SetValueEx(mConn, mServerID, ID, 0, Misc.Converter.StringToBytes(strjsoninitparam));
        }
        #endregion

        /// <summary>
        /// Calls the base first, then acts only when the connection is up. It requests member 0
        /// once, so the properties get filled even if nothing is ever pushed, and then subscribes
        /// with a mask of uint.MaxValue.
        /// </summary>
        public override void ConnectNotify(IFConn @from)
        {
            base.ConnectNotify(from);
            if (from.IsConnected)
            {
                //获取值
                CurrObjSys.GetValueEx(mConn, mServerID, ID, 0);
                //订阅值
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, 0);
            }
        }

        /// <summary>
        /// Only member 0 is handled; any other id is ignored. The payload is deserialized into a
        /// fresh Pack_Params and copied through the setters one by one, so each equality guard
        /// decides what fires. For example, if only adlag differs from the local copy, only ADLag
        /// raises PropertyChanged.
        /// </summary>
        public override void PushGetValue(IFConn @from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case 0:
                 string strjsoninitparam = Misc.Converter.BytesToString(infodata);
                    var param = Newtonsoft.Json.JsonConvert.DeserializeObject<INITPARAM_OBJ_INTERFACE.Pack_Params>(strjsoninitparam);
                    PosLength = param.poslength;
                    AutoOrgInterval = param.auto_org_interval;
                    PosOfGrid = param.posOfGrid;
                    IsTimeGridAdvEnabled = param.isTimeGridAdvEnabled;
                    ADLag = param.adlag;
                    Encoder1_mmpp = param.encoder1_mmpp;
                    Speed1Scale = param.speed1scale;
                    FilmVSrc = param.filmVSrc;
                    FilmVThreshold = param.filmVThreshold;
                    Encoder2_mmpp = param.encoder2_mmpp;
                    Encoder2_comp = param.encoder2_comp;
                    MmOfR = param.mmOfR;
                    DataValidSrc = param.data_valid_src;
                    AutoF1F3 = param.autof1f3; ;
                    ReStartDelay = param.restartDelay;
                    VScan = param.vscan;
                    VJOG = param.vjog;
                    VAccuracy = param.vaccuracy;
                    SVelocity = param.svelocity;
                    ATime = param.atime;
                    DTime = param.dtime;
                    HVelocity1 = param.hvelocity1;
                    HVelocity2 = param.hvelocity2;
                    HasProfileSample = param.hasProfileSample;
                    HasHold = param.hasHold;
                    DBKeepMonth = param.dBKeepMonth;
                    DbPath = param.dbPath;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A pushed notification carries the same JSON shape as a get reply, so the info id is
        /// handed on as the member id.
        /// </summary>
        public override void PushInfo(IFConn @from, uint srcid, ushort infoid, byte[] infodata)
        {
            PushGetValue(from, srcid, infoid, infodata);
        }
    }
}
