/*
 * Builds and wires together one film-blowing thickness gauge. The constructor creates parameters,
 * databases, the dynArea display state, the warning system, the AD instrument and two gauge modes.
 * Property bindings then push recipe and instrument values into dynArea, and the warning's ringing
 * state into an instrument output. The gauge modes turn raw AD readings into thickness through
 * AD2Thick or Ad2Thk, which read the curve and recipe K at call time. A one-second poll debounces
 * AD range alarms, and dynArea change events raise or clear license and connection warnings; two
 * small classes are AutoMapper-backed flat copies for JSON storage.
 */
using System;
using System.Collections.Generic;
using LANROTEC.Thick.Base.Server;
using LANROTEC.OBJComponents.Server;
using BriveNia;
using LANROTEC.Thick.Base.Common;
using System.IO;
using Misc;
using LANROTEC.OBJComponents.Common;
using FObjBase;
using System.Reflection;
using System.Diagnostics;
using LANROTEC.Thick.Blowing.IService;
using System.ComponentModel;
using LANROTEC.Thick.Blowing.Server.Model;
using AutoMapper;
using Newtonsoft.Json;
using ERRNOs = LANROTEC.Thick.Blowing.Common.ERRNOs;

namespace LANROTEC.Thick.Blowing.Server
{
    /// <summary>
    /// Flat copy of BlowingDetect for JSON storage; AutoMapper matches members by name, so renaming
    /// a field here silently stops it from being copied.
    /// </summary>
    public class BlowingDetectJsonDb
    {
        public double RAngle;
        public BlowingSignType SignType = BlowingSignType.Short;
        public bool IsSign0Double = false;
        public bool IsSign1Double = false;
        public TimeSpan DefaultRPeriod;
        public TimeSpan LimitSignTime;
        public double FilmLength;
        public double RollPerimeter;
        public bool IsSignFilter = false;
        public bool IsLackSignMode;
        public bool Is3D = false;

        /// <summary>
        /// Built once per process; ReverseMap makes the same configuration map JsonDb back to
        /// BlowingDetect as well.
        /// </summary>
        public static Mapper Mapper { get; } = new Mapper(new MapperConfiguration(c => c.CreateMap<BlowingDetect, BlowingDetectJsonDb>().ReverseMap()));
    }

    public class ScanWarningJsonDb
    {
        public bool Enable = false;
        public bool IsAutoTarget = false;

        /// <summary>
        /// 连续出现异常点的个数,而且是边缘异常点
        /// </summary>
        public int AlarmCnt_Tolerance;

        /// <summary>
        /// Same two-way name-based mapping as BlowingDetectJsonDb, for ScanWarning.
        /// </summary>
        public static Mapper Mapper { get; } = new Mapper(new MapperConfiguration(c => c.CreateMap<ScanWarning, ScanWarningJsonDb>().ReverseMap()));
    }
    public class ScanWarningCheckEventArgs
    {
        public bool isWarning;
        public LANROTEC.Thick.Blowing.Server.Model.Db_Profile profile;
        public LANROTEC.Thick.Blowing.Server.Model.Lc_ScanData scandata;
    }

    /// <summary>
    /// 吹膜
    /// </summary>
    public class TDGage
    {
        private const int MARKNO_UPDATEV = 1;
        private const int MARKNO_INITHISTORY = 2;
        private const int MARKNO_PUSH_ACCESS = 3;
        /// <summary>
        /// Holds the gauge name and is used as a relative directory, so it resolves against
        /// whatever the current directory was at construction.
        /// </summary>
        public string mParamDirectory = null;
        public string mName = null;

        public DynArea dynArea;
        public BlowingFixProfile profile;
        public CurveCollection curve;
        public LANROTEC.OBJComponents.Server.WarningSystem warning;
        public LanrotecAD7 lanrotecAd = null;
        private GageModeManager gmManager;
        public GM_Fix gmFix = null;
        public GM_BlowingFix gmRenZiJiaFix = null;
        public ScanWarning scanWarning;
        public InitParam initParam = null;
        public SysParam sysParam = null;

        private Model.DbModel dbModel;
        public Model.HistoryDb historyDb;
        private Model.LocalDb localDb;
        public Model.BulkDb bulkDb;

        public TDGage(string nam)
        {
            this.mName = nam;
            this.mParamDirectory = mName;
            if (!Directory.Exists(mParamDirectory))
            {
                Directory.CreateDirectory(mParamDirectory);
            }
            // Set before any component is constructed, so relative paths used afterwards resolve
            // inside the gauge directory; this is process-wide, so a second TDGage would move it
            // again.
            Environment.CurrentDirectory = mParamDirectory;

            sysParam = new SysParam(null);
            profile = new BlowingFixProfile(null);
            curve = new CurveCollection(null);
            initParam = new InitParam(null);
            dbModel = new Model.DbModel();
            localDb = new Model.LocalDb();
            historyDb = new Model.HistoryDb();
            bulkDb = new BulkDb();

            dynArea = new DynArea();

            warning = new LANROTEC.OBJComponents.Server.WarningSystem();
            scanWarning = new ScanWarning();

            lanrotecAd = new LanrotecAD7();
            gmManager = new GageModeManager();
            gmFix = new GM_Fix(lanrotecAd);
            gmRenZiJiaFix = new GM_BlowingFix(lanrotecAd);

            #region 4.0架构
            // dbModel must be initialised first because historyDb and bulkDb receive it;
            // KeepDbSize relies on initParam already being constructed above.
            dbModel.Init();
            historyDb.Init(dbModel, localDb);
            historyDb.KeepDbSize(initParam.DBKeepMonth);
            bulkDb.Init(historyDb, localDb, dbModel);
            // Before the bindings below: their first copy can already raise a warning.
            warning.Init(this.historyDb.ErrorBuffer);
            #endregion

            #region 配置属性绑定
            //配方
            Misc.BindingOperations.SetBinding(profile.Param, "PName", dynArea, "ProductName");
            Misc.BindingOperations.SetBinding(profile.Param, "Target", () =>
            {
                // Stored in hundredths and truncated: Target 25.555 gives 2555.
                dynArea.Target = (int)(profile.Param.Target * 100);
            });
            Misc.BindingOperations.SetBinding(profile.Param, new string[] { "Target", "TolerancePercent" }, () =>
             {
                 // Re-run when either property changes: Target 25 with TolerancePercent 0.05 gives
                 // 25*0.05*100 = 125.
                 dynArea.Alarm = (int)(profile.Param.Target * profile.Param.TolerancePercent * 100);
             });
            Misc.BindingOperations.SetBinding(profile.Param, "K", dynArea, "Comp");
            // Attached before the lanrotecAd bindings, so Hrs and FLYADIsConnect values pushed
            // through them reach this handler.
            dynArea.PropertyChanged += mDynArea_PropertyChanged;
            //GageMode
            Misc.BindingOperations.SetBinding(this.gmManager, "State", dynArea, "ControllerState");
            //以下代码用于AD仪表
            lanrotecAd.Load();
            // Bindings from lanrotecAd are set up after connecting; their current values are copied
            // into dynArea when the bindings are made.
            lanrotecAd.Connect();

            Misc.BindingOperations.SetBinding(lanrotecAd, "IStatus", dynArea, "IStatus");
            Misc.BindingOperations.SetBinding(lanrotecAd, "OStatus", dynArea, "OStatus");
            Misc.BindingOperations.SetBinding(lanrotecAd, "Position", dynArea, "Position");
            Misc.BindingOperations.SetBinding(lanrotecAd, "Position2", dynArea, "Position2");
            Misc.BindingOperations.SetBinding(lanrotecAd, "Surplus", dynArea, "Hrs");
            Misc.BindingOperations.SetBinding(lanrotecAd, "IsConnected", dynArea, "FLYADIsConnect");


            // Both calls pass BIT(3) as the first argument; the second has bit 3 cleared while
            // ringing and set otherwise.
            Misc.BindingOperations.SetBinding(this.warning, "IsRinging", () =>
            {
                if (this.warning.IsRinging)
                {
                    // ~ produces an int with every other bit set; the UInt16 cast keeps only its
                    // low 16 bits.
                    this.lanrotecAd.SetOutput((UInt16)MyBase.BIT(3), (UInt16)~(MyBase.BIT(3)));
                }
                else
                {
                    this.lanrotecAd.SetOutput((UInt16)MyBase.BIT(3), (UInt16)(MyBase.BIT(3)));
                }
            });

            // Needs warning and historyDb initialised, which happened above.
            this.scanWarning.Init(this.warning, this.historyDb);

            // gmFix gets the integer converter and gmRenZiJiaFix the double one; both read curve
            // and profile.Param.K on every call, so recipe changes apply to the next sample.
            gmFix.Init(dynArea, AD2Thick);
            gmFix.IsIgnoreDataWhenIdle = false;
            gmManager.AddGM(gmFix);
            gmManager.AddGM(gmRenZiJiaFix);
            gmRenZiJiaFix.Init(Ad2Thk, dynArea, profile.Param, historyDb,bulkDb);
            // Only this mode is started here, and only after its Init has received its
            // dependencies.
            gmRenZiJiaFix.Start();

            // Kept last so the poll does not start until dynArea, warning and the instrument
            // bindings exist.
            ErrNoForCheckInit();

            #endregion 
        }

        /// <summary>
        /// Records the sample in SampleAD[0], then maps the first curve point's AD onto the new
        /// reading and revises the curve.
        /// </summary>
        void mGMRenZiJiaFix_EPCSampled(int ad)
        {
            CurveCollection ccol = this.curve;
            this.dynArea.SampleAD[0] = ad;
            List<CurveCollection.ExChange> exitem = new List<CurveCollection.ExChange>();
            // Returns after SampleAD is written, so with an empty curve the sample is still shown
            // but the curve is untouched.
            if (ccol.Curves.Count == 0) return; 
            exitem.Add(new CurveCollection.ExChange { OrgAD = ccol.Curves[0].AD, 
                CurrAD = ad });
            ccol.ModifyExChange(exitem);
            ccol.ReviseCurve();
        }

       
        /// <summary>
        /// Debounced alarm: a condition must hold on consecutive polls before ON is sent, and any
        /// false poll resets it.
        /// </summary>
        private class ErrNoForCheckItem
        {
            public ERRNO errno;
            /// <summary>
            /// 检查条件
            /// </summary>
            public Func<bool> conditional;
            /// <summary>
            /// 判定条件N次
            /// </summary>
            public int cnt;
            public LANROTEC.OBJComponents.Server.WarningSystem mWarning;

            /// <summary>
            /// OFF is sent only if the alarm had fired (timer 0); an armed but unfired item resets
            /// silently.
            /// </summary>
            public void Clear()
            {
                if (timer == 0)
                {
                    mWarning.Add(errno.Code, errno.Descrption, ERR_STATE.OFF);
                }
                timer = -1;
            }
            /// <summary>
            /// -1 means idle, a positive value counts remaining polls, and 0 means fired.
            /// </summary>
            int timer = -1;
            public void OnPoll()
            {
                // With cnt 20, the first true poll arms 20 and the 21st consecutive true poll
                // reaches 0 and sends ON; while the condition stays true, ON is sent again on
                // every later poll.
                if (conditional())
                {
                    if (timer < 0) timer = cnt;
                    else
                    {
                        if (timer > 0) timer--;
                        if (timer == 0)
                        {
                            mWarning.Add(errno.Code, errno.Descrption, ERR_STATE.ON);
                        }
                    }
                }
                else
                {
                    Clear();
                }
            }
        }
        private List<ErrNoForCheckItem> ErrNoForCheckItems = new List<ErrNoForCheckItem>();
        private bool isInit_onpoll_checkErrNo;
        private void ErrNoForCheckInit()
        {
            ErrNoForCheckItems.Add(new ErrNoForCheckItem {
                errno = ERRNOs.BASE_ERRNO_AD_MIN,
                cnt = 20,
                conditional = () => dynArea.AD < dynArea.ADMax*0.01
            });
            ErrNoForCheckItems.Add(new ErrNoForCheckItem
            {
                errno = ERRNOs.BASE_ERRNO_AD_MAX,
                cnt = 20,
                conditional = () => dynArea.AD > dynArea.ADMax * 0.98
            });

            foreach (var eitem in ErrNoForCheckItems)
            {
                // Must be set before the poll is registered: OnPoll and Clear call mWarning
                // without a null check.
                eitem.mWarning = this.warning;
            }

            // A one-second period turns cnt 20 into roughly 21 seconds of continuous out-of-range
            // AD before the alarm.
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.ADD, onpoll_checkErrNo, TimeSpan.FromSeconds(1));
        }
        private void onpoll_checkErrNo()
        {
            // Runs once on the first poll because PropertyChanged reports only later changes, not
            // states already present.
            if (!isInit_onpoll_checkErrNo)
            {
                isInit_onpoll_checkErrNo = true;
                checkDynAreaError();
            }
            // While disconnected, AD readings are not judged and fired AD alarms are switched OFF;
            // the disconnect warning itself comes from mDynArea_PropertyChanged.
            if (!dynArea.FLYADIsConnect)
            {
                foreach (var eitem in ErrNoForCheckItems) eitem.Clear();
            }
            else
                foreach (var eitem in ErrNoForCheckItems) eitem.OnPoll();
        }
        void mDynArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Hrs")
            {
                // The range excludes both ends: 47 raises the tip, 0 and 48 do not; no OFF is ever
                // sent for this tip.
                if (this.dynArea.Hrs < 48 && this.dynArea.Hrs > 0)
                {
                    this.warning.Add(ERRNOs.BASE_ERRNO_LICENSE_TIP.Code, ERRNOs.BASE_ERRNO_LICENSE_TIP.Descrption, ERR_STATE.ON);
                }
            }
            else if (e.PropertyName == "SecuteLock")
            {
                if (this.dynArea.SecuteLock)
                {
                    this.warning.Add(ERRNOs.BASE_ERRNO_LICENSE.Code, ERRNOs.BASE_ERRNO_LICENSE.Descrption, ERR_STATE.ON);
                }
                else
                {
                    this.warning.Add(ERRNOs.BASE_ERRNO_LICENSE.Code, ERRNOs.BASE_ERRNO_LICENSE.Descrption, ERR_STATE.OFF);
                }
            }
            else if (e.PropertyName == "FLYADIsConnect")
            {
                if (!this.dynArea.FLYADIsConnect)
                {
                    this.warning.Add(ERRNOs.BASE_ERRNO_FLYAD7DISCONNECTED.Code, ERRNOs.BASE_ERRNO_FLYAD7DISCONNECTED.Descrption, ERR_STATE.ON);
                }
                else
                {
                    this.warning.Add(ERRNOs.BASE_ERRNO_FLYAD7DISCONNECTED.Code, ERRNOs.BASE_ERRNO_FLYAD7DISCONNECTED.Descrption, ERR_STATE.OFF);
                }
            }
        }
        private void checkDynAreaError()
        {
            if (this.dynArea.Hrs < 48 && this.dynArea.Hrs > 0)
            {
                this.warning.Add(ERRNOs.BASE_ERRNO_LICENSE_TIP.Code, ERRNOs.BASE_ERRNO_LICENSE_TIP.Descrption, ERR_STATE.ON);
            }
            if (this.dynArea.SecuteLock)
            {
                this.warning.Add(ERRNOs.BASE_ERRNO_LICENSE.Code, ERRNOs.BASE_ERRNO_LICENSE.Descrption, ERR_STATE.ON);
            }
            if (!this.dynArea.FLYADIsConnect)
            {
                this.warning.Add(ERRNOs.BASE_ERRNO_FLYAD7DISCONNECTED.Code, ERRNOs.BASE_ERRNO_FLYAD7DISCONNECTED.Descrption, ERR_STATE.ON);
            }
        }

        /// <summary>
        /// Reads the FileVersion resource of the entry assembly's file, which may be null if the
        /// file has no version resource.
        /// </summary>
        public string Version
        {
            get
            {
                Assembly assembly1 = Assembly.GetEntryAssembly();

                FileInfo fileinfo1 = new FileInfo(assembly1.Location);

                FileVersionInfo versionInfo1 = FileVersionInfo.GetVersionInfo(assembly1.Location);
                return versionInfo1.FileVersion;
            }


        }

        #region 提供给GageMode FIX用的函数
        ///将AD值转换为厚度值，并且换算K值，也就是对厚度值进行坡度修正 
        public int AD2Thick(int ad)
        {
            // Invalid readings return NULL_VALUE unchanged; valid ones are looked up on the curve,
            // scaled by K and truncated, so a curve value of 2500 with K 1.02 gives 2550.
            int ret = MyBase.NULL_VALUE;
            if (MyBase.ISVALIDATA(ad))
            {
                ret = this.curve.AD2Value(ad, AD2ValueFlag.Normal);
                ret = (int)(ret * this.profile.Param.K);
            }
            return ret;
        }
        public double Ad2Thk(int ad)
        {
            double ret = double.NaN;
            if (MyBase.ISVALIDATA(ad))
            {
                // The curve value is in hundredths: 2500 becomes 25.0, then K 1.02 gives 25.5;
                // invalid readings give NaN instead of NULL_VALUE.
                ret = this.curve.AD2Value(ad, AD2ValueFlag.Normal) / 100.0;
                ret *= profile.Param.K;  //6.2.0.3
            }
            return ret;
        }

        #endregion 
    }
}
