/*
 * Closes a temperature feedback loop between thickness scans and the furnace zones of a PLC. Zone
 * temperatures come in through FurnaceOfSubdivide change events and a three-second poll, and are
 * pushed into mHeatCell as heats and currents. New scans from the bulk database are filtered in
 * Add, stored in the history database and fed to mHeatBuf, whose thickness percentages drive
 * mHeatCell and, while IsAuto is set, its Auto step. Applied heats go back to the PLC through
 * Output and are recorded in mHeatChanged for undo and redo, while named heat sets live in a
 * separate JSON mark store. Init must follow construction, because the scan, delay and warning
 * paths need the services and databases it stores.
 */
using AutoMapper;
using LANROTEC.ZALBETO.Common;
using LANROTEC.ZALBETO.Server.Model;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.Server;
using FObjBase;
using Misc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace LANROTEC.ZALBETO.Server
{
    /// <summary>
    /// Delay and Step are persisted to feedback.json through FeedbackHeatJsonDb; the other
    /// properties are runtime state.
    /// </summary>
    public class FeedbackHeat : LANROTEC.ZALBETO.IService.IFeedbackHeatService, INotifyPropertyChanged
    {
        #region 构造函数
        /// <summary>
        /// Order matters here. Load runs before this object's own PropertyChanged handler is
        /// attached, so restoring Delay does not reach UpdateTotalDelay. ChannelCnt is taken from
        /// the PLC group before the channel-sized arrays are built. plc.Init comes last, so the PLC
        /// plans are registered only after the Fos handlers and bindings are in place.
        /// </summary>
        public FeedbackHeat()
        {
            Load();
            HeatsProductName = feedbackHeatsMarkJsonDb.CurrMarkName;
            plc = new FurnaceSystem();
            for (int fosidx = 0; fosidx < plc.Fos.Count(); fosidx++)
            {
                plc.Fos[fosidx].PropertyChanged += fos_PropertyChanged;
            }
            Misc.BindingOperations.SetBinding(plc.PLCos, "IsConnectedWithPLC", this, "IsConnectedWithPLC");
            ChannelCnt = plc.FosCnt;
            Init_boltCnt();
            Init_channelCnt();
            PropertyChanged += FeedbackHeat_PropertyChanged;
            mHeatCell.Init(mHeatBuf);
            mHeatCell.PreHeatApplyEvent = (object c) => { return true; };
            // After each heat apply, the applied heats are pushed onto the undo history and the
            // undo position moves to that newest entry. The latest scan record is then stamped
            // with the new HTime, heats and current values, has its stability recomputed and is
            // passed to AddThickHeat again.
            mHeatCell.AfterHeatApplyEvent += (object c) =>
            {
                mHeatChanged.Add(mHeatCell.Heats);
                resetUndo();
                //保存
                if (lastLcThickHeat != null)
                {
                    lastLcThickHeat.HTime = mHeatCell.HTime;
                    lastLcThickHeat.Heats = mHeatCell.Heats.ToArray();
                    lastLcThickHeat.PVs = mHeatCell.Currs.ToArray();
                    setLcThickHeatIsStable(lastLcThickHeat);
                    mHistoryDb.AddThickHeat(lastLcThickHeat);
                }
            };
            // Clearing offsets also returns the undo position to the newest entry.
            mHeatCell.AfterClearOffsetsEvent += (object c) => {
                resetUndo();
            };
            mHeatCell.PropertyChanged += mHeatCell_PropertyChanged;
            // Kp stays in step both ways between mHeatCell and mHeatBuf, while HTime flows one way
            // into LastChangedTime.
            Misc.BindingOperations.SetBinding(mHeatCell, "Kp", mHeatBuf, "Kp", Misc.BindingOperations.BindingMode.TwoWay);
            Misc.BindingOperations.SetBinding(mHeatCell, "HTime", this, "LastChangedTime");
            plc.Init();
        }
        #endregion
        #region 缺陷

        /// <summary>
        /// Registers a PLC poll with a three-second interval. Each run keeps the disconnection
        /// warning in step with IsConnectedWithPLC, then copies every zone's TempSV into heats and
        /// TempPV into currents and clears the offsets. This way mHeatCell follows the PLC values
        /// as a whole set, not only through single change events.
        /// </summary>
        private void InitError()
        {
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.PLC, () =>
            {
                Misc.BindingOperations.SetBinding(this, "IsConnectedWithPLC", () =>
                {
                    ERR_STATE state = !IsConnectedWithPLC ? ERR_STATE.AppearanceState : ERR_STATE.DisAppearanceState;
                    ERRNO errno = ERRNOs.ERRNO_PLC_DISCONNECTED;
                    mWarning.Add(errno.Code, errno.Descrption, state);
                });
                var currsNow = plc.Fos.Select(fos => (int)fos.TempPV).ToArray();
                var heatsNow = plc.Fos.Select(fos => (int)fos.TempSV).ToArray();
                // Heats read from the PLC are set with the skip flag raised, so
                // mHeatCell_PropertyChanged does not send them straight back through Output.
                isSkipHeatChanged = true;
                mHeatCell.ModifyHeats(heatsNow);
                isSkipHeatChanged = false;
                mHeatCell.ModifyCurrs(currsNow);
                mHeatCell.ClearOffsets();
            }, TimeSpan.FromSeconds(3), true, false, this, 3, true);
        }

        #endregion
        #region 私有函数

        /// <summary>
        /// Resizes the bolt-indexed arrays of buffer and cell. It runs at start and on every
        /// BoltCnt change; after Init, BoltCnt follows NBolts of the blowing service.
        /// </summary>
        private void Init_boltCnt()
        {
            mHeatBuf.Init_boltCnt(BoltCnt);
            mHeatCell.Init_boltCnt(BoltCnt);
        }

        /// <summary>
        /// Resizes the per-zone history, buffer and cell to ChannelCnt, then moves the undo
        /// position to the end of the history.
        /// </summary>
        private void Init_channelCnt()
        {
            mHeatChanged.Init(ChannelCnt);
            mHeatBuf.Init_channelCnt(ChannelCnt);
            mHeatCell.Init_channelCnt(ChannelCnt);
            resetUndo();
        }

        /// <summary>
        /// Maps a zone change to its index in plc.Fos. TempPV updates one current value and TempSV
        /// updates one heat; the heat is set under the skip flag so the PLC's own setpoint is not
        /// echoed back.
        /// </summary>
        void fos_PropertyChanged(object s, PropertyChangedEventArgs e)
        {
            FurnaceOfSubdivide fos = s as FurnaceOfSubdivide;
            int fosIdx = plc.Fos.IndexOf(fos);
            if (e.PropertyName == "TempPV")
            {
                mHeatCell.ModifyCurrs(fosIdx, (int)fos.TempPV);
            }
            else if (e.PropertyName == "TempSV")
            {
                isSkipHeatChanged = true;
                mHeatCell.ModifyHeats(fosIdx, (int)fos.TempSV);
                isSkipHeatChanged = false;
            }
        }

        /// <summary>
        /// Only heat changes made while the skip flag is down are sent out to the zone setpoints.
        /// </summary>
        void mHeatCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Heats")
            {
                if (isSkipHeatChanged) return;
                Output(mHeatCell.Heats.ToArray());
            }
        }
        /// <summary>
        /// A new BoltCnt resizes the arrays, a new Delay recomputes the buffer delay, and losing
        /// the PLC connection switches automatic control off.
        /// </summary>
        private void FeedbackHeat_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BoltCnt")
            {
                Init_boltCnt();
            }
            else if (e.PropertyName == "Delay")
            {
                UpdateTotalDelay();
            }
            else if (e.PropertyName == "IsConnectedWithPLC")
            {
                if (!IsConnectedWithPLC)
                {
                    IsAuto = false;
                }
            }
        }

        #endregion
        /// <summary>
        /// Must run once after the constructor. lastScanDataEndTime is seeded from the record the
        /// history database returns for frame 0, so a scan with that end time is skipped later.
        /// InitError starts last, because its poll writes to mWarning.
        /// </summary>
        public void Init(LANROTEC.Thick.Blowing.IService.IBlowingService blowingService, LANROTEC.Thick.Blowing.IService.IBlowingDetectService bDetect, LANROTEC.Thick.Blowing.IService.IBulkDbService bulkDbService, LANROTEC.OBJComponents.Server.WarningSystem warning, LANROTEC.ZALBETO.Server.Model.HistoryDb historyDb)
        {
            this.blowingService = blowingService;
            this.bulkDbService = bulkDbService;
            this.bDetect = bDetect;
            mWarning = warning;
            this.mHistoryDb = historyDb;
            mHeatCell.Init3(blowingService);
            Misc.BindingOperations.SetBinding(blowingService, "NBolts", this, "BoltCnt");
            bulkDbService.PropertyChanged += BulkDbService_PropertyChanged;
            this.bDetect.PropertyChanged += MBDetect_PropertyChanged;
            mHistoryDb.GetFrame(0, (object asyncContext, object retData) =>
            {
                var reponse = retData as LANROTEC.ZALBETO.IService.GetFrameReponse;
                if (reponse.thickHeat != null)
                {
                    lastScanDataEndTime = reponse.thickHeat.EndTime;
                }
            }, null);
            InitError();
        }

        /// <summary>
        /// Each LastScanDataId change fetches frame Id 0 with Mix 1. A null scan, or one whose end
        /// time equals the last one handled, is dropped, so each distinct end time reaches Add only
        /// once even if the notification repeats.
        /// </summary>
        private void BulkDbService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LastScanDataId")
            {
                bulkDbService.GetFrame(new Thick.Blowing.IService.Pack_GetFrameRequest() { Id = 0, Mix = 1 }, (object asyncContext, object retData) =>
                {
                    var reponse = retData as Thick.Blowing.IService.Pack_GetFrameReponse;
                    if (reponse.scanData == null) return;

                    var dsc = reponse.scanData;
                    if (lastScanDataEndTime == dsc.EndTime) return;
                    lastScanDataEndTime = dsc.EndTime;
                    Add(dsc.Time, dsc.EndTime, dsc.IsBackw, dsc.RPeriod, dsc.RCnt, dsc.OrgBoltNo, dsc.RAngle, dsc.FilmLength, dsc.FilmVelocity, dsc.K, dsc.Thicks, dsc.Boltmap);
                }, this);
            }
        }

        /// <summary>
        /// Film length and velocity set the length-over-velocity part of the total delay, so either
        /// change recomputes it.
        /// </summary>
        void MBDetect_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FilmLength")
            {
                UpdateTotalDelay();
            }
            else if (e.PropertyName == "FilmVelocity")
            {
                UpdateTotalDelay();
            }
        }

        /// <summary>
        /// Switches automatic control off and applies empty pre-heats, then puts back the pre-heats
        /// that were pending so they are not lost.
        /// </summary>
        private void StopAnyHeating()
        {
            IsAuto = false;
            var preheats = mHeatCell.PreHeats.ToArray();
            var isokret = true;
            mHeatCell.ClearPreHeats();
            mHeatCell.HeatApply();
            if (isokret) mHeatCell.ModifyPreHeats(preheats);
        }
        /// <summary>
        /// Raised while heats are set from PLC values; see mHeatCell_PropertyChanged.
        /// </summary>
        private bool isSkipHeatChanged = false;
        private LANROTEC.ZALBETO.Server.Model.HistoryDb mHistoryDb;
        private LANROTEC.OBJComponents.Server.WarningSystem mWarning;
        /// <summary>
        /// End time of the last scan handled; scans with an equal end time are treated as the same
        /// scan.
        /// </summary>
        private DateTime lastScanDataEndTime;

        /// <summary>
        /// The total buffer delay is Delay seconds plus film length over velocity, taken as
        /// minutes. Example: Delay 10, length 50 and velocity 20 give 2.5 minutes, so the total is
        /// 10 + 150 = 160 s. With the buffer at 157 s the 3 s gap is ignored; at 150 s it is
        /// replaced by 160 s. Below velocity 10, or before Init, nothing changes.
        /// </summary>
        private void UpdateTotalDelay()
        {
            if (bDetect == null) return;
            if (bDetect.FilmVelocity < 10) return;
            var totalmins = bDetect.FilmLength / bDetect.FilmVelocity;
            int totalseconds = (int)(Delay + totalmins * 60);
            int configseconds = (int)mHeatBuf.Delay.TotalSeconds;
            if (Math.Abs(totalseconds - configseconds) > 5)
            {
                mHeatBuf.Delay = TimeSpan.FromSeconds(totalseconds);
            }
        }
        /// <summary>
        /// Writes each heat to its zone setpoint and raises IsTempSVChanged for the PLC. Only
        /// indexes below both ChannelCnt and FosCnt are written, and heats must hold at least that
        /// many values.
        /// </summary>
        private void Output(int[] heats)
        {
            for (int fpIdx = 0; fpIdx < ChannelCnt && fpIdx < plc.FosCnt; fpIdx++)
            {
                int heat = heats[fpIdx];
                plc.Fos[fpIdx].TempSV = heat;
                plc.Fos[fpIdx].IsTempSVChanged = true;
            }
        }

        /// <summary>
        /// A record is stable when its scan Time is later than HTime plus Delay seconds plus
        /// length/velocity minutes. Example: Delay 10, length 50 and velocity 20 need Time to be
        /// more than 160 s after HTime. A velocity under 2 or fewer than one rotation always gives
        /// unstable.
        /// </summary>
        private void setLcThickHeatIsStable(LANROTEC.ZALBETO.Server.Model.Lc_ThickHeat lcThickHeat)
        {
            var Time = lcThickHeat.Time;
            var HTime = lcThickHeat.HTime;
            var FilmLength = lcThickHeat.FilmLength;
            var FilmVelocity = lcThickHeat.FilmVelocity;
            if (FilmVelocity < 2.0)
            {
                lcThickHeat.IsStable = false;
            }
            else if (lcThickHeat.RCnt < 1)
            {
                lcThickHeat.IsStable = false;
            }
            else
            {
                lcThickHeat.IsStable = Time > HTime + TimeSpan.FromSeconds(Delay) + TimeSpan.FromMinutes(FilmLength / FilmVelocity);
            }
        }

        /// <summary>
        /// Accepts a scan only if it has exactly BoltCnt values, no more than half of them NaN,
        /// velocity of at least 2 and length of at least 1. With 100 bolts, 50 NaN values pass and
        /// 51 are rejected.
        /// </summary>
        private void Add(DateTime time, DateTime endtime, bool isBackw, TimeSpan period, int rotateCnt, int orgboltno, double rAngle, double filmLength, double filmVelocity, double K, double[] frame, List<BoltMapCell> boltMaps)
        {
            if (frame.Count() != BoltCnt) return;
            int NaNCnt = frame.Count(_d => double.IsNaN(_d));
            if (NaNCnt > (int)(BoltCnt / 2)) return;
            if (filmVelocity < 2.0) return;
            if (filmLength < 1.0) return;

            //记录
            var lcThickHeat = new Server.Model.Lc_ThickHeat
            {
                Time = time,
                EndTime = endtime,
                IsBackw = isBackw,
                RPeriod = period,
                RCnt = rotateCnt,
                OrgBoltNo = orgboltno,
                RAngle = rAngle,
                FilmLength = filmLength,
                FilmVelocity = filmVelocity,
                K = K,
                Thicks = frame,
                Boltmap = boltMaps,
                HTime = mHeatCell.HTime,
                Heats = mHeatCell.Heats.ToArray(),
                PVs = mHeatCell.Currs.ToArray()
            };
            // The record is stored and kept as lastLcThickHeat before the buffer is fed, so even a
            // frame the buffer rejects is the one updated by the next heat apply.
            setLcThickHeatIsStable(lcThickHeat);
            mHistoryDb.AddThickHeat(lcThickHeat);
            lastLcThickHeat = lcThickHeat;
            if (!mHeatBuf.Add(lcThickHeat)) return; //如果生成数据出错，不再继续后面的动作。
            // The cell gets new thickness percentages on each frame the buffer accepts. The
            // automatic adjustment runs only while IsAuto is set.
            mHeatCell.SetThickPercents(mHeatBuf.ThickPercents);
            if (IsAuto)
            {
                mHeatCell.Auto();
            }
        }

        #region 存储
        /// <summary>
        /// Restores Delay and Step from feedback.json onto this object. A missing or unreadable
        /// file returns false and keeps the field defaults.
        /// </summary>
        private bool Load()
        {
            if (System.IO.File.Exists(file_path))
            {
                try
                {
                    var sText = System.IO.File.ReadAllText(file_path);
                    var obj = JsonConvert.DeserializeObject<FeedbackHeatJsonDb>(sText);
                    FeedbackHeatJsonDb.Mapper.Map(obj, this);
                    return true;
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Writes Delay and Step as indented JSON. Errors are swallowed, so callers get no failure
        /// signal.
        /// </summary>
        private void Save()
        {
            try
            {
                var obj = FeedbackHeatJsonDb.Mapper.Map<FeedbackHeatJsonDb>(this);
                string sText = JsonConvert.SerializeObject(obj, Formatting.Indented);
                System.IO.File.WriteAllText(file_path, sText);
            }
            catch { }
        }
        #endregion
        #region undo

        public int UndoIdx
        {
            get { return undoidx; }
            private set
            {
                if (undoidx == value) return;
                undoidx = value;
                NotifyPropertyChanged("UndoIdx");
            }
        }
        public bool IsInUndo
        {
            get { return isinundo; }
            private set
            {
                if (isinundo == value) return;
                isinundo = value;
                NotifyPropertyChanged("IsInUndo");
            }
        }
        public DateTime UndoTime
        {
            get { return undotime; }
            private set
            {
                if (DateTime.Equals(undotime, value)) return;
                undotime = value;
                NotifyPropertyChanged("UndoTime");
            }
        }

        /// <summary>
        /// Undo and Redo move one step through the applied-heat history. They only load the chosen
        /// heats as pre-heats; nothing reaches the PLC until the heats are applied.
        /// </summary>
        public void Undo()
        {
            updateUodo(UndoIdx - 1);
        }
        public void Redo()
        {
            updateUodo(UndoIdx + 1);
        }

        /// <summary>
        /// Out-of-range indexes are ignored, so Undo stops at the oldest entry and Redo at the
        /// newest.
        /// </summary>
        private void updateUodo(int idx)
        {
            if (idx < 0) return;
            if (idx >= mHeatChanged.mItem.Count()) return;
            mHeatCell.ModifyPreHeats(mHeatChanged.mItem[idx].Heats);
            UndoTime = mHeatChanged.mItem[idx].Time;
            IsInUndo = idx <= mHeatChanged.mItem.Count() - 1;
            UndoIdx = idx;
        }

        /// <summary>
        /// 重置UI的信息，
        /// 应用或清除偏置后调用
        /// </summary>
        private void resetUndo()
        {
            // Points at the newest entry, or -1 when the history is empty. The first Undo
            // therefore steps to the entry before the heats just applied.
            UndoIdx = mHeatChanged.mItem.Count() - 1;
            UndoTime = DateTime.MinValue;
            IsInUndo = false;
        }
        #endregion
        #region 保存和恢复和自整定
        /// <summary>
        /// Only persists Delay and Step; heats are untouched.
        /// </summary>
        public void Apply()
        {
            Save();
        }

        /// <summary>
        /// Stores a copy of the current heats under productname, replacing any mark with that name,
        /// and makes it the current mark before saving the mark store.
        /// </summary>
        public void SaveHeats(string productname)
        {
            HeatsProductName = productname;
            feedbackHeatsMarkJsonDb.CurrMarkName = HeatsProductName;
            var tarmark = feedbackHeatsMarkJsonDb.Marks.Find(m => m.name == HeatsProductName);
            if (tarmark == null)
            {
                tarmark = new FeedbackHeatsMark();
                tarmark.name = HeatsProductName;
                feedbackHeatsMarkJsonDb.Marks.Add(tarmark);
            }
            tarmark.heats = mHeatCell.Heats.ToArray();
            feedbackHeatsMarkJsonDb.Save();
        }

        /// <summary>
        /// The name list is handed to the callback synchronously.
        /// </summary>
        public void GetHeatsFileList(FObjBase.AsyncCBHandler asyncDelegate, object asyncContext)
        {
            List<string> marknames = feedbackHeatsMarkJsonDb.Marks.Select(mark => mark.name).ToList();
            asyncDelegate(asyncContext, marknames);
        }

        /// <summary>
        /// Removes every mark with that name, and saves only if something was removed.
        /// </summary>
        public void DelHeatsFile(string productname)
        {
            int removedCnt = feedbackHeatsMarkJsonDb.Marks.RemoveAll(mark => mark.name == productname);
            if (removedCnt != 0) feedbackHeatsMarkJsonDb.Save();
        }
        /// <summary>
        /// Unknown names and marks without heats are ignored. A found mark becomes current, and its
        /// heats are loaded as pending pre-heats, not applied.
        /// </summary>
        public void LoadHeatsFile(string productname)
        {
            var mark = feedbackHeatsMarkJsonDb.Marks.Find(m => m.name == productname);
            if (mark != null && mark.heats != null)
            {
                HeatsProductName = productname;
                feedbackHeatsMarkJsonDb.CurrMarkName = HeatsProductName;
                feedbackHeatsMarkJsonDb.Save();
                mHeatCell.ModifyPreHeats(mark.heats);
            }
        }
        #endregion

        #region 成员变量

        private const int MARKNO_DELAY_ISCONNECTED = 3;
        public FurnaceSystem plc;
        private LANROTEC.Thick.Blowing.IService.IBlowingService blowingService;
        private LANROTEC.Thick.Blowing.IService.IBulkDbService bulkDbService;
        private LANROTEC.Thick.Blowing.IService.IBlowingDetectService bDetect;

        /// <summary>
        /// mHeatCell holds heats, currents and pre-heats; mHeatChanged keeps applied heats for
        /// undo; mHeatBuf collects scan records and holds the delay and Kp.
        /// </summary>
        public HeatCell mHeatCell = new HeatCell();
        private HeatChanged mHeatChanged = new HeatChanged();
        public HeatBuf mHeatBuf = new HeatBuf();

        private LANROTEC.ZALBETO.Common.FeedbackHeatsMarkJsonDb feedbackHeatsMarkJsonDb = new FeedbackHeatsMarkJsonDb();
        /// <summary>
        /// Latest record written by Add; it is updated again after each heat apply.
        /// </summary>
        private Lc_ThickHeat lastLcThickHeat = null;
        #endregion

        #region 属性
        private int undoidx;
        private bool isinundo;
        private DateTime undotime;

        /// <summary>
        /// Setters here skip equal values, so handlers and bindings see only real changes.
        /// </summary>
        public bool IsAuto
        {
            get { return isAuto; }
            set
            {
                if (isAuto == value) return;
                isAuto = value;
                NotifyPropertyChanged("IsAuto");
            }
        }

        /// <summary>
        /// Seconds added to the film transport time in UpdateTotalDelay and setLcThickHeatIsStable.
        /// </summary>
        public int Delay
        {
            get { return delay; }
            set
            {
                if (delay == value) return;
                delay = value;
                NotifyPropertyChanged("Delay");
            }
        }

        public int Step
        {
            get { return step; }
            set
            {
                if (step == value) return;
                step = value;
                NotifyPropertyChanged("Step");
            }
        }

        /// <summary>
        /// Set from the PLC group zone count in the constructor, which replaces the default of 20.
        /// </summary>
        public int ChannelCnt
        {
            get { return channelCnt; }
            protected set
            {
                if (channelCnt == value) return;
                channelCnt = value;
                NotifyPropertyChanged("ChannelCnt");
            }
        }
        public int BoltCnt
        {
            get { return boltCnt; }
            protected set
            {
                if (boltCnt == value) return;
                boltCnt = value;
                NotifyPropertyChanged("BoltCnt");
            }
        }

        public string HeatsProductName
        {
            get { return heatsProductName; }
            protected set
            {
                if (string.Equals(heatsProductName, value)) return;
                heatsProductName = value;
                NotifyPropertyChanged("HeatsProductName");
            }
        }

        /// <summary>
        /// Driven by a binding from the PLC proxy; a change to false turns IsAuto off.
        /// </summary>
        public bool IsConnectedWithPLC
        {
            get { return isConnectedWithPLC; }
            set
            {
                if (isConnectedWithPLC == value) return;
                isConnectedWithPLC = value;
                NotifyPropertyChanged("IsConnectedWithPLC");
            }
        }
        public DateTime LastChangedTime
        {
            get { return lastChangedTime; }
            set
            {
                if (DateTime.Equals(lastChangedTime, value)) return;
                lastChangedTime = value;
                NotifyPropertyChanged("LastChangedTime");
            }
        }
        #endregion

        #region 私有属性
        private bool isAuto;
        private int delay = 10;
        private int step = 5;
        private int channelCnt = 20;
        private int boltCnt = 100;
        private string heatsProductName = "default";
        /// <summary>
        /// A relative path, so it resolves against the process working directory.
        /// </summary>
        private string file_path = "feedback.json";
        private bool isConnectedWithPLC;
        private DateTime lastChangedTime = DateTime.MinValue;
        #endregion
        #region INotifyPropertyChanged 成员
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion
    }

    /// <summary>
    /// Persisted form of FeedbackHeat. The mapper copies the members with matching names, Delay and
    /// Step, in both directions.
    /// </summary>
    public class FeedbackHeatJsonDb
    {
        public int Delay = 10;
        public int Step = 5;

        #region Mapper
        public static Mapper Mapper { get; } = new Mapper(new MapperConfiguration(c =>
        {
            c.CreateMap<FeedbackHeat, FeedbackHeatJsonDb>().ReverseMap();
        }));
        #endregion
    }
}
