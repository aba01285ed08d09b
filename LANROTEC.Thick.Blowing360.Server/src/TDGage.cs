/*
 * Builds and wires the whole thickness gage. It creates the parameters, databases, warning system,
 * AD device and gauge modes, and binds their properties to the shared DynArea status object.
 * Thickness is read through the calibration curve scaled by the profile's K factor. Warnings come
 * from three sources: property-change handlers, a one-time check on the first poll, and a
 * one-second poll that debounces AD range faults. Construction order matters, because later steps
 * use objects created and initialized earlier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Misc;
using FObjBase;
using FObjBase.Reflect;
using NLog;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Blowing.Common;
using LANROTEC.Thick.Blowing.Server;
using LANROTEC.Thick.Blowing.Server.Model;
using LANROTEC.OBJComponents.Server;
using LANROTEC.Thick.Base.Server;
using System.ComponentModel;
using BriveNia;
using LANROTEC.OBJComponents.Common;
using ERRNOs = LANROTEC.Thick.Blowing.Common.ERRNOs;

namespace LANROTEC.Thick.Blowing360.Server
{
    public class TDGage
    {
        const int alarmLamp_bit = 4;
        public string mParamDirectory;
        public string mName;
        public DynArea dynArea;
        public BlowingFixProfile profile;
        public CurveCollection curve;
        public WarningSystem warning;
        public LanrotecAD7 lanrotecAd;
        GageModeManager gmManager;
        public GM_Fix gmFix;
        public GM_BlowingFix360 gmRenZiJiaFix;
        public ScanWarning scanWarning;
        public InitParam initParam;
        public SysParam sysParam;
        DbModel dbModel;
        public HistoryDb historyDb;
        LocalDb localDb;
        public BulkDb bulkDb;

        /// <summary>
        /// The current directory is changed for the whole process, so every relative path used
        /// afterwards resolves inside the gage's named folder.
        /// </summary>
        public TDGage(string nam)
        {
            mName = nam;
            mParamDirectory = mName;
            if (!System.IO.Directory.Exists(mParamDirectory))
            {
                System.IO.Directory.CreateDirectory(mParamDirectory);
            }
            System.Environment.CurrentDirectory = mParamDirectory;

            sysParam = new SysParam(null);
            profile = new BlowingFixProfile(null);
            curve = new CurveCollection(null);
            initParam = new InitParam(null);

            dbModel = new DbModel();
            localDb = new LocalDb();
            historyDb = new HistoryDb();
            bulkDb = new BulkDb();

            dynArea = new DynArea();
            
            warning = new WarningSystem();
            scanWarning = new ScanWarning();

            lanrotecAd = new LanrotecAD7();
            gmManager = new GageModeManager();
            gmFix = new GM_Fix(lanrotecAd);
            gmRenZiJiaFix = new GM_BlowingFix360(lanrotecAd);

            dbModel.Init();
            historyDb.Init(dbModel, localDb);
            // Uses DBKeepMonth from initParam, which must already be constructed.
            historyDb.KeepDbSize(initParam.DBKeepMonth);
            bulkDb.Init(historyDb, localDb, dbModel);
            // Before the bindings below: their first copy can already raise a warning.
            warning.Init(historyDb.ErrorBuffer);

            BindingOperations.SetBinding(profile.Param, "PName", dynArea, "ProductName");
            BindingOperations.SetBinding(profile.Param, "Target", () =>
            {
                // Target is stored scaled by 100 and truncated, e.g. Target 25.5 gives 2550.
                dynArea.Target = (int)(profile.Param.Target * 100);
            });
            BindingOperations.SetBinding(profile.Param, new string[] { "Target", "TolerancePercent" }, () =>
            {
                // Re-evaluated when either Target or TolerancePercent changes, e.g. Target 25 with
                // TolerancePercent 0.1 gives Alarm 250.
                dynArea.Alarm = (int)(profile.Param.Target * profile.Param.TolerancePercent * 100);
            });
           
            BindingOperations.SetBinding(profile.Param, "K", dynArea, "Comp");
            // Subscribed before the AD bindings below, so their first copies into Hrs and
            // FLYADIsConnect reach the handler.
            dynArea.PropertyChanged += mDynArea_PropertyChanged;
            BindingOperations.SetBinding(gmManager, "State", dynArea, "ControllerState");

            // The device settings are loaded and connected before its status properties are bound.
            lanrotecAd.Load();
            lanrotecAd.Connect();
            BindingOperations.SetBinding(lanrotecAd, "IStatus", dynArea, "IStatus");
            BindingOperations.SetBinding(lanrotecAd, "OStatus", dynArea, "OStatus");
            BindingOperations.SetBinding(lanrotecAd, "Position", dynArea, "Position");
            BindingOperations.SetBinding(lanrotecAd, "Position2", dynArea, "Position2");
            // The device's Surplus feeds Hrs, which drives the license-tip warning.
            BindingOperations.SetBinding(lanrotecAd, "Surplus", dynArea, "Hrs");
            BindingOperations.SetBinding(lanrotecAd, "IsConnected", dynArea, "FLYADIsConnect");
           
            BindingOperations.SetBinding(warning, "IsRinging", () =>
            {
                if (warning.IsRinging)
                {
                    // Only the lamp bit, index alarmLamp_bit-1, is written: its value is cleared
                    // while ringing and set while silent.
                    lanrotecAd.SetOutput((ushort)MyBase.BIT(alarmLamp_bit - 1), unchecked((ushort)~MyBase.BIT(alarmLamp_bit - 1)));
                }
                else
                {
                    lanrotecAd.SetOutput((ushort)MyBase.BIT(alarmLamp_bit - 1), (ushort)MyBase.BIT(alarmLamp_bit - 1));
                }
            });
           
            scanWarning.Init(warning, historyDb);

            gmFix.Init(dynArea, AD2Thick);
            gmFix.IsIgnoreDataWhenIdle = false;
            gmManager.AddGM(gmFix);
            gmManager.AddGM(gmRenZiJiaFix);
            // The fix mode receives the double converter Ad2Thk, while GM_Fix receives the int
            // AD2Thick.
            gmRenZiJiaFix.Init(Ad2Thk,dynArea, profile.Param,historyDb,bulkDb);
            gmRenZiJiaFix.Start();

            // Done last, so the poll only starts once every checked object exists.
            ErrNoForCheckInit();
        }

        /// <summary>
        /// SampleAD[0] is written even when there are no curves. Otherwise the first curve's AD is
        /// remapped to the new reading, and the curve is revised.
        /// </summary>
        void mGMRenZiJiaFix_EPCSampled(int ad)
        {
            CurveCollection cur = curve;
            this.dynArea.SampleAD[0] = ad;

            List<CurveCollection.ExChange> list = new List<CurveCollection.ExChange>();
            if (cur.Curves.Count == 0) return;

            list.Add(new CurveCollection.ExChange()
            {
                OrgAD = cur.Curves[0].AD,
                CurrAD = ad
            });
            cur.ModifyExChange(list);
            cur.ReviseCurve();
        }

        #region Errno for Check
        /// <summary>
        /// Debounces one error condition. timer -1 means idle. The first true poll loads cnt, and
        /// each further true poll counts down. At 0 the error is raised, and it is raised again on
        /// every later true poll.
        /// </summary>
        class ErrNoForCheckItem
        {
            public ERRNO errno;
            public Func<bool> conditional;
            public int cnt;
            public WarningSystem mWarning;
            int timer = -1;
            public void Clear()
            {
                // RESTORE is sent only if the error had actually been raised. A condition that
                // clears before the countdown ends reports nothing.
                if (timer == 0)
                {
                    mWarning.Add((int)errno.Code, errno.Descrption, ERR_STATE.RESTORE);
                }

                timer = -1;
            }
            public void OnPoll()
            {
                if (conditional())
                {
                    if (timer < 0) timer = cnt;
                    else
                    {
                        if (timer > 0) timer--;
                        if (timer == 0)
                        {
                            mWarning.Add((int)errno.Code, errno.Descrption, ERR_STATE.ON);
                        }
                    }
                }
                else
                {
                    Clear();
                }
            }
        }

        List<ErrNoForCheckItem> ErrNoForCheckItems = new List<ErrNoForCheckItem>();
        void ErrNoForCheckInit()
        {
            ErrNoForCheckItems.Add(new ErrNoForCheckItem()
            {
                errno = ERRNOs.BASE_ERRNO_AD_MIN,
                cnt = 20,
                conditional = (() => dynArea.AD < dynArea.ADMax * 0.01)
            });
            ErrNoForCheckItems.Add(new ErrNoForCheckItem()
            {
                errno = ERRNOs.BASE_ERRNO_AD_MAX,
                cnt = 20,
                conditional = (() => dynArea.AD > dynArea.ADMax * 0.98)
            });
            // Set after construction, but before the first poll, because OnPoll and Clear both use
            // it.
            foreach (var i in ErrNoForCheckItems) i.mWarning = warning;
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.ADD, onpoll_checkErrNo, TimeSpan.FromSeconds(1));
        }
        bool isInit_onpoll_checkErrNo = false;
        void onpoll_checkErrNo()
        {
            // The first poll reports license and connection states that already hold, since the
            // handler only reacts to later changes.
            if (!isInit_onpoll_checkErrNo)
            {
                isInit_onpoll_checkErrNo = true;
                checkDynAreaError();
            }

            if (dynArea.FLYADIsConnect == false)
            {
                // While the device is disconnected, the AD checks are reset, and any raised AD
                // error is restored. The disconnect itself is reported by the property handler.
                foreach (var i in ErrNoForCheckItems) i.Clear();
            }
            else
            {
                foreach (var i in ErrNoForCheckItems) i.OnPoll();
            }
        }

        void mDynArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Hrs")
            {
                // The tip is raised when Hrs lies strictly between 0 and 48. No other Hrs value
                // changes it here.
                if (dynArea.Hrs < 48 && dynArea.Hrs > 0)
                {
                    warning.Add((int)ERRNOs.BASE_ERRNO_LICENSE_TIP.Code, ERRNOs.BASE_ERRNO_LICENSE_TIP.Descrption, ERR_STATE.ON);
                }
            }
            else if (e.PropertyName == "SecuteLock")
            {
                if (dynArea.SecuteLock) warning.Add((int)ERRNOs.BASE_ERRNO_LICENSE.Code, ERRNOs.BASE_ERRNO_LICENSE.Descrption, ERR_STATE.ON);
                else warning.Add((int)ERRNOs.BASE_ERRNO_LICENSE.Code, ERRNOs.BASE_ERRNO_LICENSE.Descrption, ERR_STATE.RESTORE);
            }
            else if (e.PropertyName == "FLYADIsConnect")
            {
                if (dynArea.FLYADIsConnect == false) warning.Add((int)ERRNOs.BASE_ERRNO_FLYAD7DISCONNECTED.Code, ERRNOs.BASE_ERRNO_FLYAD7DISCONNECTED.Descrption, ERR_STATE.ON);
                else warning.Add((int)ERRNOs.BASE_ERRNO_FLYAD7DISCONNECTED.Code, ERRNOs.BASE_ERRNO_FLYAD7DISCONNECTED.Descrption, ERR_STATE.RESTORE);
            }
        }
        /// <summary>
        /// Only raises states; it never sends RESTORE.
        /// </summary>
        void checkDynAreaError()
        {
            if (dynArea.Hrs < 48 && dynArea.Hrs > 0) warning.Add((int)ERRNOs.BASE_ERRNO_LICENSE_TIP.Code, ERRNOs.BASE_ERRNO_LICENSE_TIP.Descrption, ERR_STATE.ON);
            if (dynArea.SecuteLock) warning.Add((int)ERRNOs.BASE_ERRNO_LICENSE.Code, ERRNOs.BASE_ERRNO_LICENSE.Descrption, ERR_STATE.ON);
            if (dynArea.FLYADIsConnect == false) warning.Add((int)ERRNOs.BASE_ERRNO_FLYAD7DISCONNECTED.Code, ERRNOs.BASE_ERRNO_FLYAD7DISCONNECTED.Descrption, ERR_STATE.ON);
        }
        #endregion
        /// <summary>
        /// Returns NULL_VALUE for invalid AD. Otherwise the curve value is scaled by K and
        /// truncated, e.g. a curve value of 2500 with K 1.02 gives 2550.
        /// </summary>
        public int AD2Thick(int ad)
        {
            int thk = MyBase.NULL_VALUE;
            if (MyBase.ISVALIDATA(ad))
            {
                thk = curve.AD2Value(ad, AD2ValueFlag.SameAsTV_VALUE);
                thk = (int)(thk * profile.Param.K);

            }
            return thk;
        }

        /// <summary>
        /// Same conversion in real units: the curve value is divided by 100 first. For example,
        /// 2500 becomes 25.0, and with K 1.02 it becomes 25.5. Invalid AD gives NaN.
        /// </summary>
        public double Ad2Thk(int ad)
        {
            double result = double.NaN;
            if (MyBase.ISVALIDATA(ad))
            {
                result = curve.AD2Value(ad, AD2ValueFlag.SameAsTV_VALUE) / (double)100;
                result *= profile.Param.K;

            }
            return result;
        }
    }
}
