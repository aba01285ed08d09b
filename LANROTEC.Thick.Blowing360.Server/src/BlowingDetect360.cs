/*
 * Tracks a continuously rotating blown-film frame from digital input edges and estimates, for any
 * timestamp, the frame angle and how far the film has travelled. Input-status events feed two
 * histories: limit-switch edges, where each new limit cell counts one rotation and updates the
 * measured period, and touch-roll pulses, where each pulse is one RollPerimeter of film. A 200 ms
 * poll recomputes Angle and FilmVelocity, and clears all state when limits or roll pulses stay
 * quiet too long. Queries interpolate linearly inside these histories: GetFuture and GetAgo shift
 * a time forward or back by a film length along the roll list, and LimitListSearch turns a time
 * into an angle within its rotation. Film-info-changed times are queued until enough roll pulses
 * exist to place them. Init must be called before any of this runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FObjBase;
using BriveNia;
using Misc;
using System.IO;
using Newtonsoft.Json;
using NLog;
using PropertyChanged;
using _RAngle = System.Double;
using AutoMapper;
using LANROTEC.Thick.Blowing.IService;

namespace LANROTEC.Thick.Blowing360.Server
{
    /// <summary>
    /// 吹膜旋转架角度 与 薄膜位置检测
    /// </summary>
    public class BlowingDetect360 : IBlowingDetectService, INotifyPropertyChanged
    {
        #region ==接口实现==
        /// <summary>
        /// Kept only to satisfy the interface: the getter always returns 360 and the setter
        /// discards the value, since a continuous rotation has no swing range.
        /// </summary>
        [Obsolete("360连续旋转 此接口无效")]
        public _RAngle RAngle { get { return 360.0; } set { } }

        [Obsolete("360连续旋转 此接口无效")]
        public bool IsSign0Double { get; set; }
        [Obsolete("360连续旋转 此接口无效")]
        public bool IsSign1Double { get; set; }


        [Obsolete("360连续旋转 此接口无效")]
        public BlowingSignType SignType { get; set; } = BlowingSignType.KICK;

        [Obsolete("360连续旋转 此接口无效")]
        public TimeSpan LimitSignTime { get; set; } = TimeSpan.FromSeconds(4);         //限位失效判定的时间        




        [Obsolete("360连续旋转 此接口无效")]
        public bool IsSignFilter { get; set; }                    //限位滤波

        [Obsolete("360连续旋转 此接口无效")]

        public bool IsLackSignMode { get; set; }

        [Obsolete("360连续旋转 此接口无效")]

        public bool Is3D { get; set; }












        /// <summary>
        /// DefaultRPeriod is the rotation period assumed before two limit edges have been seen, and
        /// the value RenZiJiaPeriod falls back to in Clear. FilmLength is multiplied by 1000 before
        /// it is added to roll positions measured in RollPerimeter units, and FilmVelocity divides
        /// RollPerimeter by 1000. So if RollPerimeter is in millimetres, FilmLength is in metres
        /// and the velocity is in metres per minute.
        /// </summary>
        public TimeSpan DefaultRPeriod { get; set; }
        public double FilmLength { get; set; }
        public double RollPerimeter { get; set; }




        /// <summary>
        /// Current frame angle in 0..360, refreshed on every poll from the limit list. It is
        /// mirrored to 360 minus the angle when Direction is LEFT.
        /// </summary>
        public double Angle { get; private set; }

        /// <summary>
        /// Set by whichever limit input changed last: limit 0 gives RIGHT, limit 1 gives LEFT. The
        /// mirroring in LimitListSearch applies this current value to past timestamps as well.
        /// </summary>
        public DIRECTION Direction { get; private set; }
        /// <summary>
        /// Number of limit cells added since the last Clear. The index conversions rely on the
        /// retained cells being the latest mLimitList.Count of these rotations.
        /// </summary>
        public virtual int RotationCnt { get; protected set; }


        /// <summary>
        /// -1 after Clear, otherwise 0 or 1 for the last limit input that changed.
        /// </summary>
        public int LastLimitNo { get; private set; }
        /// <summary>
        /// Time since the last limit activity, or since mDefaultTime when no limit has been seen.
        /// Once it exceeds 25 minutes the poll calls Clear.
        /// </summary>
        public TimeSpan PastTime { get; private set; }
        public double FilmVelocity { get; private set; }
        public TimeSpan RenZiJiaPeriod { get; private set; }


        /// <summary>
        /// Time from the oldest buffered roll pulse to now, updated only while at least two pulses
        /// exist.
        /// </summary>
        public TimeSpan BufTotalTime { get; private set; }

        /// <summary>
        /// Sequence numbers that the sign list reports for its oldest and newest entries. Both stay
        /// -1 until the first limit edge arrives.
        /// </summary>
        public int FirstSignBM { get; protected set; } = -1;
        public int LastSignBM { get; protected set; } = -1;
        #endregion ==接口实现==

        /// <summary>
        /// 全局时间戳
        /// </summary>
        private DateTime mDefaultTime;
        /// <summary>
        /// 触边辊变换
        /// </summary>
        private RList<RollCell> mRollList;
        //限位变换
        public RList<LimitCell> mLimitList;
        /// <summary>
        /// Raw limit edges with the interval to the previous edge. Clear does not empty this list,
        /// so it keeps history across resets.
        /// </summary>
        private RList<SignData> mSignList;

        /// <summary>
        /// Trigger times waiting for a film-info-changed event. They are kept until the roll list
        /// can place them a film length ahead.
        /// </summary>
        private List<DateTime> mdtFilmInfoChangedEventList = new List<DateTime>();
        // 限位0, 限位1, 触边辊 的输入位 (从1计)
        private const int Limit0_bit = 9;
        /// <summary>
        /// Inputs are numbered from 1 here but tested zero-based, hence the "- 1" at every CHECKBIT
        /// call.
        /// </summary>
        private const int Limit1_bit = 10;
        private const int Roll_bit = 11;

        /// <summary>
        /// Relative path, so the file is read from and written to the process's current directory.
        /// </summary>
        string file_path = "blowingdetect360.json";


        /// <summary>
        /// The lists are created before Clear because Clear empties them. The PropertyChanged
        /// handler is attached last, so the property assignments made here do not trigger film-info
        /// recalculation.
        /// </summary>
        public BlowingDetect360()
        {
            DefaultRPeriod = TimeSpan.FromMinutes(8);
            RenZiJiaPeriod = DefaultRPeriod;
            RollPerimeter = 314;

            FilmLength = 25.0;
            Angle = 0;
            FilmVelocity = 0;
            mRollList = new RList<RollCell>(4000);
            mLimitList = new RList<LimitCell>(10);
            mSignList = new RList<SignData>(10);
            RotationCnt = 0;
            this.Clear();
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(RenZiJiaAndFilmPositionDetect_PropertyChanged);
        }

        /// <summary>
        /// mLastCnt-mLimitList.Count-1表示限位队列第0个数据的计数RotationCnt值
        /// 不在队列内返回-1
        /// mLimitList修改时会联动调用
        /// </summary>
        /// <param name="rotationcnt"></param>
        /// <returns></returns>
        private int RotationCntToLimitIndex(int rotationcnt)
        {
            // With no rotations counted, no limit index exists. Otherwise the oldest retained cell
            // carries count RotationCnt - Count + 1. Example: RotationCnt 25 and Count 10 map
            // rotation 16 to index 0 and rotation 25 to index 9. Rotation 26 maps to 10, which
            // callers treat as the future.
            if (RotationCnt == 0) return -1;
            return rotationcnt - 1 - (RotationCnt - mLimitList.Count);
        }
        private int LimitIndexToRotationCnt(int index)
        {
            // Inverse of RotationCntToLimitIndex. Index -1, used for times before the first cell,
            // gives the count just before the oldest cell; for example, 25 - 10 - 1 + 1 = 15.
            if (RotationCnt == 0) return 0;
            return RotationCnt - mLimitList.Count + index + 1;
        }


        /// <summary>
        /// 参数检查错误
        /// </summary>
        public void CheckParamErr()
        {
            // Out-of-range values are replaced by fallbacks. The fallback period here is 5.8
            // minutes, not the 8 minutes set in the constructor.
            if (this.DefaultRPeriod.TotalMinutes < 4 || this.DefaultRPeriod.TotalMinutes > 25) { this.DefaultRPeriod = TimeSpan.FromMinutes(5.8); }
            if (FilmLength < 0 || FilmLength > 100) { FilmLength = 25; }
            if (RollPerimeter < 100 || RollPerimeter > 1000) { RollPerimeter = 314; }
        }

        private void TouchFilmInfoChanged(DateTime dt)
        {
            // Nothing is queued while no one listens, so times from before the first subscription
            // are never reported.
            if (FilmInfoChangedEvent == null) return;
            mdtFilmInfoChangedEventList.Add(dt);
            TouchFilmInfoChanged();
        }


        /// <summary>
        /// Drains the queue from its oldest entry. A GetFuture result of 1 means the roll list does
        /// not yet reach a film length past that time, so draining stops and resumes on the next
        /// roll pulse. A result of 0 places the oldest time, and that result covers all later
        /// entries, so the whole queue is dropped and one event is raised. A result of -1 (before
        /// the roll history) drops only that entry, and the event is raised only if it was the last
        /// one.
        /// </summary>
        private void TouchFilmInfoChanged()
        {
            if (FilmInfoChangedEvent == null) return;

            while (mdtFilmInfoChangedEventList.Count > 0)
            {
                DateTime dt = mdtFilmInfoChangedEventList.First();

                DateTime dt_future;
                int iret = this.GetFuture(dt, out dt_future);
                if (iret == 1)
                {
                    return;
                }
                else if (iret == 0)
                {
                    mdtFilmInfoChangedEventList.Clear();
                    FilmInfoChangedEvent(this, new FilmInfoChangedEventArgs(dt_future));
                }
                else
                {
                    mdtFilmInfoChangedEventList.RemoveAt(0);
                    if (mdtFilmInfoChangedEventList.Count == 0)
                    {                        
                        FilmInfoChangedEvent(this, new FilmInfoChangedEventArgs(dt_future));
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each property-change notification. A new FilmLength or RollPerimeter invalidates
        /// estimates reaching back four rotations, a new period invalidates one, and a new
        /// DefaultRPeriod is copied into RenZiJiaPeriod, which in turn raises its own
        /// recalculation.
        /// </summary>
        private void RenZiJiaAndFilmPositionDetect_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FilmLength"||e.PropertyName== "RollPerimeter")
            {
                TouchFilmInfoChanged_lastLimit(4);
            }
            else if (e.PropertyName == "RenZiJiaPeriod")
            {
                TouchFilmInfoChanged_lastLimit(1);
            }
            else if (e.PropertyName == "DefaultRPeriod")
            {
                RenZiJiaPeriod = DefaultRPeriod;
            }
        }
        /// <summary>
        /// Picks the start of the cell just before the last last_cnt cells. Example: with 10 cells
        /// and last_cnt 4, idx 5 is used. Whenever idx is 0 or less (too few cells), mDefaultTime,
        /// the assumed start before the first limit, is used instead.
        /// </summary>
        private void TouchFilmInfoChanged_lastLimit(int last_cnt)
        {
            if (mLimitList.Count < last_cnt) last_cnt = mLimitList.Count;
            int idx = mLimitList.Count - last_cnt - 1;
            if (idx <= 0) TouchFilmInfoChanged(mDefaultTime); else TouchFilmInfoChanged(mLimitList[idx].dt_begin);
        }

        /// <summary>
        /// Must be called once before use: it subscribes to input edges and registers OnPoll on the
        /// 200 ms poll.
        /// </summary>
        public void Init(ILanrotecAD flyad)
        {
            flyad.IStatusChangedEvent += new IStatusChangedEventHandler(flyad_IStatusChangedEvent);
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.BASE_200MS, OnPoll);
        }

        private void update_limit(IStatusChangedEventArgs e)
        {
            // If both limit inputs changed in one event, limit 1 wins because it is tested second.
            // A cleared input bit counts as the active edge (limitstat true).
            bool isLimit = false;
            DateTime dt = e.Time;
            bool limitstat = false;
            int limitno = 0;

            if (MyBase.CHECKBIT(e.IChanged, Limit0_bit - 1))
            {
                isLimit = true;
                limitno = 0;
                if (!MyBase.CHECKBIT(e.IStatus, Limit0_bit - 1)) { limitstat = true; }   //限位器器上升沿
            }

            if (MyBase.CHECKBIT(e.IChanged, Limit1_bit - 1)) { isLimit = true; limitno = 1;
                if (!MyBase.CHECKBIT(e.IStatus, Limit1_bit - 1)) { limitstat = true; }   //限位器器上升沿
            }

            if (isLimit == false) return;
            Direction = (limitno == 0) ? DIRECTION.RIGHT : DIRECTION.LEFT;
            LastLimitNo = limitno;
            SignData sd = new SignData() { Time = dt, On = limitstat, No =limitno };
            // Interval to the previous sign, which is left at its default for the very first one.
            if (mSignList.Count() > 0)
            {
                SignData lastsd = mSignList.Last();
                sd.Interval = dt - lastsd.Time;
            }
           
            mSignList.RAdd(sd);
            FirstSignBM=mSignList.Index2No(0);
            LastSignBM=mSignList.GetLastNo();
            
            update_limit(dt, limitstat);
        }
        //更新限位队列
        private void update_limit(DateTime dt, bool status)
        {
            // An active edge opens a new cell and counts a rotation. An inactive edge only closes
            // the newest cell, except when the list is empty; in that case it also opens a cell so
            // that the rotation is counted.
            if (status == true)
            {
                mLimitList.RAdd(new LimitCell() { dt_begin = dt, dt_end = dt });
                RotationCnt++;
            }
            else
            {
                if (mLimitList.Count > 0)
                {
                    LimitCell l = mLimitList.Last();
                    l.dt_end = dt;
                }
                else
                {
                    mLimitList.RAdd(new LimitCell() { dt_begin = dt, dt_end = dt });
                    RotationCnt++;
                }
            }
            update_param_for_limit(dt);
        }

        private void update_param_for_limit(DateTime dt)
        {
            if (mLimitList.Count() > 0)
            {
                LimitCell last = mLimitList.Last();
                // Equality with dt_begin means this call just opened a cell. Only then is the
                // period re-measured, as the gap between the two newest cell starts. With a single
                // cell, the time one assumed period earlier becomes mDefaultTime, the virtual
                // start of the rotation before it. In both cases, film info from the previous
                // rotation's start onward is flagged as changed.
                if (dt == last.dt_begin)
                {
                    if (mLimitList.Count > 1)
                    {
                        DateTime last1 = mLimitList[mLimitList.Count - 1].dt_begin;
                        DateTime last2 = mLimitList[mLimitList.Count - 2].dt_begin;
                        this.RenZiJiaPeriod = last1 - last2;
                        TouchFilmInfoChanged(last2);
                    }
                    else if (mLimitList.Count == 1)
                    {
                        DateTime last1 = mLimitList[mLimitList.Count - 1].dt_begin;
                        this.mDefaultTime = last1 - this.RenZiJiaPeriod;
                        TouchFilmInfoChanged(this.mDefaultTime);
                    }
                }
            }
        }

        private void update_roll(IStatusChangedEventArgs e)
        {
            if (!MyBase.CHECKBIT(e.IChanged, Roll_bit - 1))
                return;
            // Only the edge where the roll bit becomes cleared counts as one perimeter of film.
            // Each such pulse may unblock queued film-info times.
            bool rollstat = !MyBase.CHECKBIT(e.IStatus, Roll_bit - 1);
            DateTime dt = e.Time;
            if (rollstat)
            {
                mRollList.RAdd(new RollCell() { dt = dt });
                TouchFilmInfoChanged();
            }
        }

        private void flyad_IStatusChangedEvent(object sender, IStatusChangedEventArgs e)
        {
            update_limit(e);
            update_roll(e);
        }

        /// <summary>
        /// Order matters: each check may Clear before the following update runs, so after a timeout
        /// the update reads empty lists. For example, OnPoll_updateFilmV then needs at least two
        /// pulses again.
        /// </summary>
        private void OnPoll()
        {
            OnPoll_checkRVelocity();
            OnPoll_updateRV();
            OnPoll_checkFilmV();
            OnPoll_updateFilmV();
        }

        private void OnPoll_checkRVelocity()
        {
            DateTime last = mDefaultTime; ;
            if (mLimitList.Count > 0)
            {
                var l = mLimitList.Last();
                // dt_end of the newest cell is used when set, so a long active limit signal does
                // not count as inactivity.
                if (l.dt_end != DateTime.MinValue)
                    last = l.dt_end;
                else
                    last = l.dt_begin;
            }
            PastTime = DateTime.Now - last;
            if (PastTime > TimeSpan.FromMinutes(25))
            {
                Clear();
            }
        }

        private void OnPoll_updateRV()
        {
            double angle; int RotationCnt;
            // The local RotationCnt shadows the property, so polling never changes the rotation
            // count.
            LimitListSearch(DateTime.Now, false, out angle, out RotationCnt);
            Angle = angle;
        }

        private void OnPoll_updateFilmV()
        {
            // Averages the last up to four intervals between roll pulses. If pulses stop, the time
            // from the second pulse of that window to now, divided by the same count, takes over
            // once it exceeds twice the average, so the velocity decays toward 0. Example:
            // RollPerimeter 314 with a pulse every 0.5 s gives 0.314 / (0.5/60) = 37.68 per
            // minute.
            if (mRollList.Count > 1)
            {
                DateTime last = mRollList[mRollList.Count - 1].dt;
                int part = 5;
                if (part > mRollList.Count) part = mRollList.Count;
                DateTime last2 = mRollList[mRollList.Count - part].dt;
                DateTime last1 = mRollList[mRollList.Count - (part - 1)].dt;
                TimeSpan ts2 = TimeSpan.FromTicks((last - last2).Ticks / (part - 1));
                TimeSpan now = TimeSpan.FromTicks((DateTime.Now - last1).Ticks / (part - 1));
                TimeSpan tot;
                if (now > (ts2 + ts2))
                {
                    tot = now;
                }
                else
                {
                    tot = ts2;
                }
                FilmVelocity = ((RollPerimeter / 1000.0) / tot.TotalMinutes);
                BufTotalTime = DateTime.Now - mRollList[0].dt;

            }
        }

        private void OnPoll_checkFilmV()
        {
            if (mRollList.Count > 0)
            {
                DateTime last = mRollList[mRollList.Count - 1].dt;
                // A gap of more than one minute since the last roll pulse resets all tracking, not
                // only the roll data.
                if ((DateTime.Now - last).TotalMinutes > 1)
                {
                    this.Clear();
                }
            }
        }

        /// <summary>
        /// Resets the rotation and roll state and moves the reference time to now. The sign list
        /// and the FirstSignBM and LastSignBM values are kept. ClearEvent is raised last, after the
        /// state is already empty.
        /// </summary>
        public void Clear()
        {
            mLimitList.Clear();
            mRollList.Clear();
            this.mDefaultTime = DateTime.Now;
            FilmVelocity = 0;
            RenZiJiaPeriod = this.DefaultRPeriod;
            RotationCnt = 0;
            LastLimitNo = -1;
            this.BufTotalTime = TimeSpan.Zero;
            this.ClearEvent?.Invoke(this);
        }

        /// <summary>
        /// 历史记录功能
        /// 如果是mLimitList中有也能进入
        /// 
        /// </summary>
        /// <param name="rotationcnt"></param>
        /// <param name="filmlength"></param>
        /// <param name="timeOfFilmLength"></param>
        /// <returns></returns>
        public GetLimitTimeResult GetLimitTime(int rotationcnt, double filmlength, out DateTime timeOfFilmLength)
        {
            // NOEXIST covers both rotations older than the retained cells and the state with no
            // rotation counted. A rotation not yet started is ISFURTURE. Otherwise the start of
            // that rotation is moved forward by filmlength along the roll list. Only a GetFuture
            // result of 1 (too recent) is reported as ISFURTURE; an extrapolated result of -1
            // still counts as OK.
            timeOfFilmLength = DateTime.MinValue;
            int idx = this.RotationCntToLimitIndex(rotationcnt);
            if (idx < 0) return GetLimitTimeResult.NOEXIST;
            if (idx >= this.mLimitList.Count) return GetLimitTimeResult.ISFURTURE;
            DateTime dt = mLimitList[idx].dt_begin;

            int iret = this.GetFuture(dt, filmlength, out timeOfFilmLength);
            if (iret == 1) return GetLimitTimeResult.ISFURTURE;
            return GetLimitTimeResult.OK;
        }

        public int GetFilmInfo(out FilmInfo filminfo, DateTime dt, double filmWidth, double filmPosH)
        {
            double filmLen = this.FilmLength;            
            return GetFilmInfo(out filminfo, dt, filmWidth, filmPosH, filmLen);
        }
        private int GetFilmInfo(out FilmInfo filminfo, DateTime dt, double filmWidth, double filmPosH, double filmLen)
        {
            filminfo = null;
            // The position across the film width maps to 0..180 degrees; for example, position 250
            // on width 1000 gives 45. Values outside that range, and a MinValue time, return -1
            // without filminfo.
            double a = (filmPosH / filmWidth) * 180;
            if (a < 0.0 || a > 180.0) { return -1; }
                        
            if (dt == DateTime.MinValue) { return -1; }
                        
            double angle1, angle2;
            int RotationCnt;
            DateTime ago; double ago_velocity;
            // Finds when the film now at dt was filmLen earlier in its path, and the roll velocity
            // then. The frame angle is taken at that earlier time. A result of 1 (dt at or past
            // the last roll pulse, or under two pulses) leaves filminfo null. A result of -1 still
            // fills it from extrapolated data.
            int iret = this.GetAgo(dt, filmLen, out ago, out ago_velocity);
            if (iret == 1) return iret;
            GetAngle(a, ago, out angle1, out angle2, out RotationCnt);
            filminfo = new FilmInfo() { angle1 = angle1, angle2 = angle2, filmVelocity = ago_velocity, direction = this.Direction,rotationCnt=RotationCnt};
            return iret;
        }


        private int GetAgo(DateTime dt, out DateTime ago_dt, out double ago_velocity)
        {
            return GetAgo(dt, FilmLength, out ago_dt, out ago_velocity);
        }
        /// <summary>
        /// Turns dt into a roll position in RollPerimeter units, subtracts filmlength * 1000, and
        /// converts the result back to a time. A FindIndex result of -1 is not returned early:
        /// Index stays 0, so the first segment is extrapolated backwards. The returned code is that
        /// of the reverse lookup.
        /// </summary>
        private int GetAgo(DateTime dt, double filmlength, out DateTime ago_dt, out double ago_velocity)
        {
            ago_dt = DateTime.MinValue; ago_velocity=0;
            int Index;
            int iret = RollList_FindIndex(dt, out Index);
            if (iret == 1) { return iret; }
            
            double ago_pos = RollList_GetPosition(Index, dt);
            ago_pos -= filmlength * 1000;
            iret = RollList_GetDateTime(out Index, ago_pos, out ago_dt);
            ago_velocity = RollList_GetVelocity(Index);
            
            return iret;
        }
        
        
        private int GetFuture(DateTime dt, out DateTime dt_future)
        {
            return GetFuture(dt, FilmLength, out dt_future);
        }
        /// <summary>
        /// Forward counterpart of GetAgo. Example with RollPerimeter 314 and FilmLength 25: a time
        /// halfway between pulses 3 and 4 is position 1099. Adding 25000 gives 26099, which falls
        /// in segment 83 and needs at least 85 stored pulses, or the result is 1.
        /// </summary>
        private int GetFuture(DateTime dt, double filmlength, out DateTime dt_future)
        {
            dt_future = DateTime.MinValue;
            double pos;
            int Index;
            int iret = RollList_FindIndex(dt, out Index);
            if (iret == -1)
                pos = RollList_GetPosition(0, dt);
            else if (iret == 0)
                pos = RollList_GetPosition(Index, dt);
            else
                return iret;

            pos += filmlength * 1000;
            return RollList_GetDateTime(out Index, pos, out dt_future);     
        }
        

        public enum GetLimitTimeResult
        {
            /// <summary>索引合法 返回时间合法</summary>
            OK,
            /// <summary>索引超出范围 返回时间非法</summary>
            NOEXIST,
            /// <summary>索引合法 时间点过于未来 预计值不可靠</summary>
            ISFURTURE,
        };        
        
        /// <summary>
        /// 根据时间戳 计算匀速变换后的机械角度
        /// </summary>
        /// <param name="dtEnd"></param>
        /// <param name="dtStart"></param>
        /// <param name="dt"></param>
        /// <param name="angle">0~360</param>
        private void LimitListCal_ConstantVelocity(DateTime dtEnd,DateTime dtStart,DateTime dt,out double angle)
        {
            TimeSpan span =  dt - dtStart;
            TimeSpan tsvelocity = dtEnd - dtStart;
            // Example: 2 minutes into an 8-minute rotation gives 90.
            angle = 360.0 * span.Ticks / tsvelocity.Ticks;
        }

        /// <summary>
        /// The Future case also covers an empty list, where the rotation starts at mDefaultTime. If
        /// dt lies past one full period, either the period is stretched to dt plus 10 s
        /// (modifyparam) or dt is held at the period end so the angle stops at 360. Between cells,
        /// the angle runs from the start of cell idx to the start of cell idx+1. Before the first
        /// cell, it runs from mDefaultTime to that first start.
        /// </summary>
        private  void LimitListSearch(DateTime dt,bool modifyparam, out _RAngle angle,out int rotationCnt)
        {
            int idx;
            var res = LimitList_FindIndex(dt, out idx);
            switch(res)
            {
                case ListFindIndexResult.Future :
                    // mDefaultTime is pulled back to 10 s before dt so the rotation start never
                    // lies after the queried time.
                    if (dt < mDefaultTime) mDefaultTime = dt - TimeSpan.FromSeconds(10);
                    DateTime dtEnd;
                    if (mLimitList.Count == 0)
                    {
                        dtEnd = mDefaultTime;
                    }else
                        dtEnd = this.mLimitList[idx].dt_begin;

                    rotationCnt = LimitIndexToRotationCnt(idx);
                    if (dt > dtEnd + RenZiJiaPeriod)
                    {
                        if(modifyparam)
                        {
                            RenZiJiaPeriod = dt - dtEnd + TimeSpan.FromSeconds(10);//经过测试 直接在赋值RenZiJiaPeriod影响原列表的dt结果
                        }
                        else
                        {
                            dt = dtEnd + RenZiJiaPeriod;
                        }
                    }
                    DateTime dtFuture = dtEnd + RenZiJiaPeriod;
                    LimitListCal_ConstantVelocity(dtFuture,dtEnd, dt, out angle);
                    break;
                case ListFindIndexResult.BetweenCells:
                    dtEnd = this.mLimitList[idx].dt_begin;
                    DateTime dtStart = this.mLimitList[idx + 1].dt_begin;
                    rotationCnt = LimitIndexToRotationCnt(idx);
                    LimitListCal_ConstantVelocity(dtStart,dtEnd, dt, out angle);
                    break;
                default:
                    //此时时间戳来自于更旧的历史
                    dtEnd = mDefaultTime;
                    dtStart = this.mLimitList[0].dt_begin;
                    rotationCnt = LimitIndexToRotationCnt(-1);
                    LimitListCal_ConstantVelocity( dtStart,dtEnd, dt, out angle);
                    break;
                    
                
            }

            if (Direction == DIRECTION.LEFT) angle = 360 - angle;

        }

        /// <summary>
        /// Pulse i sits at position i * RollPerimeter. The position is interpolated between pulses
        /// idx and idx+1, and extrapolated when dt lies outside that pair, so idx+1 must exist.
        /// Example: idx 3 with dt halfway gives 3*314 + 157 = 1099.
        /// </summary>
        private double RollList_GetPosition(int idx, DateTime dt)
        {
            DateTime next_dt = mRollList[idx + 1].dt; double next_cnt = (idx + 1) * this.RollPerimeter;
            DateTime prev_dt = mRollList[idx].dt; double prev_cnt = idx * this.RollPerimeter;
            return (next_cnt - prev_cnt) * (dt - prev_dt).Ticks / (next_dt - prev_dt).Ticks + prev_cnt;//线性外推
        }
        /// <summary>
        /// Velocity over segment idx, one perimeter divided by its duration in minutes, with the
        /// same /1000 scaling as FilmVelocity.
        /// </summary>
        private double RollList_GetVelocity(int idx)
        {
            DateTime next_dt = mRollList[idx + 1].dt;
            DateTime prev_dt = mRollList[idx].dt;
            return this.RollPerimeter / 1000.0 / next_dt.Subtract(prev_dt).TotalMinutes;
        }

        /// <summary>
        /// Inverse of RollList_GetPosition on segment idx. The span is truncated to whole ticks.
        /// </summary>
        private DateTime RollList_GetDateTime(int idx, double position)
        {
            DateTime next_dt = mRollList[idx + 1].dt; double next_cnt = (idx + 1) * this.RollPerimeter;
            DateTime prev_dt = mRollList[idx].dt; double prev_cnt = idx * this.RollPerimeter;
            return prev_dt.Add(new TimeSpan((long)((next_dt - prev_dt).Ticks * (position - prev_cnt) / (next_cnt - prev_cnt))));
        }
        /// <summary>
        /// Scans from the newest pulse for the segment holding the position. If it lands on the
        /// newest pulse the result is 1, because no later pulse exists to interpolate with.
        /// Positions below pulse 1, including negative ones, use segment 0 and return -1. The list
        /// must hold at least two pulses when it is non-empty, which every caller ensures through
        /// RollList_FindIndex.
        /// </summary>
        private int RollList_GetDateTime(out int idx, double position, out DateTime dt)
        {
            idx = 0;
            dt = DateTime.MinValue;
            if (mRollList.Count == 0)
                return 1;
            for (int i = mRollList.Count - 1; i > 0; i--)
            {
                if (position >= (i) * RollPerimeter)
                {
                    idx = i;
                    if (i == mRollList.Count - 1) return 1;//未来触边辊不存储 预测值不稳定
                    dt = RollList_GetDateTime(i, position);
                    return 0;
                }
            }
            idx = 0;
            dt = RollList_GetDateTime(0, position);
            return -1;
        }

        /// <summary>
        /// 判决逻辑为：数据在两点之间或两点之后 则将前点认为有效，数据到达表头认为无效
        /// -1: 过于早远
        /// 0: 定位成功
        /// 1: 过于靠近现在      
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private int RollList_FindIndex(DateTime dt, out int index)
        {
            index = 0;
            // Fewer than two pulses cannot form a segment, so the result is treated like "too
            // recent" (1).
            if (mRollList.Count <= 1) return 1;
            for (int i = mRollList.Count - 1; i >= 0; i--)
            {
                if (dt >= mRollList[i].dt)
                {
                    if (i == mRollList.Count - 1)
                    {
                        index = i;
                        return 1;//未来触边辊不存储 预测值不准
                    }
                    else
                    {
                        index = i;
                        return 0;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Future: 时间位于最后一个限位之后, 或没有限位
        /// BetweenCells: 定位到两个限位之间
        /// Past: 时间早于第一个限位
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private ListFindIndexResult LimitList_FindIndex(DateTime dt, out int index)
        {
            index = 0;
            if (mLimitList.Count <= 0) return ListFindIndexResult.Future;
            // Scans from the newest cell; the first cell starting at or before dt sets index.
            for (int i = mLimitList.Count - 1; i >= 0; i--)
            {
                var l = mLimitList[i];
                if (dt >= l.dt_begin)
                {
                    index = i;
                    if (i == mLimitList.Count - 1)
                    {
                        return ListFindIndexResult.Future;

                    }
                    else
                    {
                        return ListFindIndexResult.BetweenCells;
                    }
                }
            }
            return  ListFindIndexResult.Past;
        }

        /// <summary>
        /// Gives the two angles where a film point at cross angle a sits, one at a and one at 360 -
        /// a, both shifted by the frame angle at dt and wrapped once into 0..360. Example: a 45
        /// with a frame angle of 330 gives 15 and 285.
        /// </summary>
        private bool GetAngle(_RAngle a, DateTime dt, out _RAngle angle0, out _RAngle angle1, out int rotationCnt)
        {
            angle0 = 0; angle1 = 0; rotationCnt = 0;
            if (a > 180.0 || a < 0.0) return false;
            _RAngle b = 360 - a;           
            _RAngle angle; 
            LimitListSearch(dt,false, out angle,out rotationCnt);
            a += angle; if (a >= 360) a -= 360; else if (a < 0) a += 360;
            b += angle; if (b >= 360) b -= 360; else if (b < 0) b += 360;
            angle0 = a;
            angle1 = b;
            return true;
        }
        private enum DTSTATUS
        {
            /// <summary>
            /// 时间戳 未来充足 偏差机静置
            /// </summary>
            Future,                          
            /// <summary>
            /// 时间戳 处于过去 偏差机或远距离返回
            /// </summary>
            Past,                            
            /// <summary>
            /// 时间戳 现在 偏差机等待
            /// </summary>
            Normal,                          
            /// <summary>
            /// 时间戳 毗邻界限 偏差机交换
            /// </summary>
            Swap,                            

        };

        private enum ListFindIndexResult
        {
            Future,
            BetweenCells,
            Past,
        };

        public class FilmInfo
        {
            /// <summary>
            /// 0~360 两侧角度
            /// </summary>
            public double angle1;
            /// <summary>
            /// angle2 is the 360-minus-a side and angle1 the a side. direction is the current
            /// Direction at the time of the call, while rotationCnt is the rotation that contains
            /// the earlier time.
            /// </summary>
            public double angle2;
            public DIRECTION direction;
            public double filmVelocity;
            public int rotationCnt;
        }
        /// <summary>
        /// 获取到的界限时间发生变动
        /// </summary>
        public class FilmInfoChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Time is the estimate from GetFuture for a queued trigger time, or an extrapolated
            /// one when the trigger precedes the roll history.
            /// </summary>
            public FilmInfoChangedEventArgs(DateTime time) { this.Time = time; }
            public DateTime Time { get; set; }
        }
        public delegate void FilmInfoChangedEventHandler(object sender, FilmInfoChangedEventArgs e);
        public event FilmInfoChangedEventHandler FilmInfoChangedEvent;

        /// <summary>
        /// Raised at the end of every Clear, including the automatic timeouts in the poll and
        /// Dispose.
        /// </summary>
        public delegate void ClearEventHandler(object sender);
        public event ClearEventHandler ClearEvent;

        public void Dispose()
        {
            // Dispose only resets state and raises ClearEvent; the input and poll subscriptions
            // made in Init stay in place.
            this.Clear();
        }

        public void Apply()
        {
            Save();
        }        

        public event PropertyChangedEventHandler PropertyChanged;
             
        public bool Load()
        {

            // Any read, parse or mapping error is swallowed and reported only as false. Mapping
            // writes into this instance's properties, so their change handlers can run during
            // Load.
            if (File.Exists(file_path))
            {
                try
                {
                    string
                         json2 = File.ReadAllText(file_path);
                    BlowingDetect360JsonDb ini = JsonConvert.DeserializeObject<BlowingDetect360JsonDb>(json2);
                    BlowingDetect360JsonDb.Mapper.Map(ini, this);
                    return true;
                }
                catch
                {                    
                }
            }
            return false;
        }

        public void Save()
        {
            // Write errors are swallowed, so a failed Save is not reported to Apply's caller.
            try
            {
                BlowingDetect360JsonDb ini = BlowingDetect360JsonDb.Mapper.Map<BlowingDetect360JsonDb>(this);
                string json2 = JsonConvert.SerializeObject(ini, Formatting.Indented);
                File.WriteAllText(file_path, json2);
            }
            catch
            {
            }
        }

        public void GetSignList(AsyncCBHandler asyncDelegate, Object asyncContext)
        {
            GetSignListReponse response = new GetSignListReponse();
            response.datas = mSignList;
            asyncDelegate(asyncContext, response);
        }

        public void GetSignList(DateTime begin, AsyncCBHandler asyncDelegate, Object asyncContext)
        {

            GetSignListReponse response = new GetSignListReponse();
            // Returns signs at or after begin; with FirstSignBM and LastSignBM a client can tell
            // which entries are still buffered.
            response.datas = this.mSignList.FindAll(r => r.Time >= begin);
            asyncDelegate(asyncContext, response);
        }

        public void GetRollList(DateTime begin, AsyncCBHandler asyncDelegate, Object asyncContext)
        {

            GetRollListReponse response = new GetRollListReponse();
            response.datas = this.mRollList.FindAll(r => r.dt >= begin);
            asyncDelegate(asyncContext, response);
        }

        public void GetLimitList(DateTime begin, AsyncCBHandler asyncDelegate, Object asyncContext)
        {

            GetLimitListReponse response = new GetLimitListReponse();
            // A cell is included if it started or ended at or after begin, so a rotation that
            // began before begin but ended after it is still returned.
            response.datas = this.mLimitList.FindAll(r => r.dt_begin >= begin||r.dt_end>=begin);
            asyncDelegate(asyncContext, response);
        }

        private List<double> mFilmLength3D = new List<double>();

        public void GetFilmLength3D(AsyncCBHandler asyncDelegate, Object asyncContext)
        {
            asyncDelegate(asyncContext, new GetFilmLength3DReponse() { datas = mFilmLength3D });
        }
        public void SetFilmLength3D(List<double> data)
        {
            // Stores the given list reference as is; GetFilmLength3D hands back that same list.
            mFilmLength3D = data;
        }


    }
}
