/*
 * Keeps FilmPosition and FilmVelocity current from one of two sources chosen by FilmVSrc. In EN2
 * mode, lanrotecAd property changes drive the outputs: Position2 and Speed2 are scaled by
 * Encoder2_mmpp/1000 (speed also ×60), and an output bit sets IsRunning. In ROUND mode, each
 * turn-off of input 0x0b counts a roller pulse of MmOfR/1000 and times the gap for speed. A
 * one-second DispatcherTimer lowers the speed and extends the position between pulses. Edits to
 * VDistanceWithHeader or VSensorOffset are sent to the device as Position2 offsets of the change.
 * Init must run first, since it wires every handler.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Threading;
using Misc;
using BriveNia;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using System.Windows;

namespace LANROTEC.Thick.Base.Server
{
    /// <summary>
    /// Tracks film position and speed from one of two sources: encoder 2 counts read through lanrotecAd
    /// (EN2), or roller pulses on an input (ROUND).
    /// </summary>
    public class FilmPositionDetect : IFilmPositionDetectService, INotifyPropertyChanged
    {
        /// <summary>
        /// Input and output numbers here are 1-based, and each use subtracts 1 to get the bit index
        /// for CHECKBIT or SetOutputBit.
        /// </summary>
        const int InIdxOfVSensor = 12;
        const int OutIdxOfPosition2OnOff = 0x03;
        const int InIdxOfPosition2OnOff = 0x0b;

        /// <summary>
        /// The roller pulse input has the same number, 0x0b, as InIdxOfPosition2OnOff.
        /// </summary>
        const int InIdxOfRound = 0x0b;

        #region 对外事件

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when input 12 turns on, carrying the position at that moment minus VSensorOffset.
        /// </summary>
        public event FilmPosAt01EventHandler FilmPosAt01Event;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region 输出可绑定属性

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double filmVelocity;
        /// <summary>
        /// 薄膜速度
        /// </summary>
        public double FilmVelocity
        {
            get
            {
                return filmVelocity;
            }
            private set
            {
                if (filmVelocity == value)
                    return;
                filmVelocity = value;
                this.OnPropertyChanged(nameof(FilmVelocity));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double filmPosition;
        /// <summary>
        /// 薄膜位置
        /// </summary>
        public double FilmPosition
        {
            get
            {
                return filmPosition;
            }
            private set
            {
                if (filmPosition == value)
                    return;
                filmPosition = value;
                this.OnPropertyChanged(nameof(FilmPosition));
            }
        }

        /// <summary>
        /// 薄膜检测是否已经就绪
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool isRunning = true;
        /// <summary>
        /// Starts as true. In EN2 mode it mirrors output 3; in ROUND mode only Start and Stop
        /// change it.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return isRunning;
            }
            private set
            {
                if (isRunning == value)
                    return;
                isRunning = value;
                this.OnPropertyChanged(nameof(IsRunning));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double vDistanceWithHeaderInUsed;
        /// <summary>
        /// The header distance already applied to the device offset; the next edit sends only the
        /// difference from this value.
        /// </summary>
        public double VDistanceWithHeaderInUsed
        {
            get
            {
                return vDistanceWithHeaderInUsed;
            }
            private set
            {
                if (vDistanceWithHeaderInUsed == value)
                    return;
                vDistanceWithHeaderInUsed = value;
                this.OnPropertyChanged(nameof(VDistanceWithHeaderInUsed));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double vSensorOffsetInUsed;
        /// <summary>
        /// The sensor offset already applied to the device; used the same way as
        /// VDistanceWithHeaderInUsed.
        /// </summary>
        public double VSensorOffsetInUsed
        {
            get
            {
                return vSensorOffsetInUsed;
            }
            private set
            {
                if (vSensorOffsetInUsed == value)
                    return;
                vSensorOffsetInUsed = value;
                this.OnPropertyChanged(nameof(VSensorOffsetInUsed));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool hasReset = false;
        public bool HasReset
        {
            get
            {
                return hasReset;
            }
            private set
            {
                if (hasReset == value)
                    return;
                hasReset = value;
                this.OnPropertyChanged(nameof(HasReset));
            }
        }

        #endregion





        #region 可绑定可编辑属性

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double filmVThreshold = 2;
        public double FilmVThreshold
        {
            get
            {
                return filmVThreshold;
            }
            set
            {
                if (filmVThreshold == value)
                    return;
                filmVThreshold = value;
                this.OnPropertyChanged(nameof(FilmVThreshold));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        FilmVSRC filmVSrc = FilmVSRC.ROUND;
        /// <summary>
        /// Every handler checks this on each event, so switching takes effect on the next event. A
        /// running timer stops on its next tick once the source is no longer ROUND.
        /// </summary>
        public FilmVSRC FilmVSrc
        {
            get
            {
                return filmVSrc;
            }
            set
            {
                if (filmVSrc == value)
                    return;
                filmVSrc = value;
                this.OnPropertyChanged(nameof(FilmVSrc));
            }
        }



        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double encoder2_mmpp = 0.1;
        /// <summary>
        /// Scale for every Position2 conversion. Example: 0.1 and Position2 50000 give a film
        /// position of 5.
        /// </summary>
        public double Encoder2_mmpp
        {
            get
            {
                return encoder2_mmpp;
            }
            set
            {
                if (encoder2_mmpp == value)
                    return;
                encoder2_mmpp = value;
                this.OnPropertyChanged(nameof(Encoder2_mmpp));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double mmOfR = 377;
        /// <summary>
        /// Each roller pulse advances the position by MmOfR/1000, which is 0.377 with the default.
        /// </summary>
        public double MmOfR
        {
            get
            {
                return mmOfR;
            }
            set
            {
                if (mmOfR == value)
                    return;
                mmOfR = value;
                this.OnPropertyChanged(nameof(MmOfR));
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double vDistanceWithHeader = 0;
        /// <summary>
        /// Reset() starts the position at the negative of this value, and each change moves
        /// Position2 by the negative of the change.
        /// </summary>
        public double VDistanceWithHeader
        {
            get
            {
                return vDistanceWithHeader;
            }
            set
            {
                if (vDistanceWithHeader == value)
                    return;
                vDistanceWithHeader = value;
                this.OnPropertyChanged(nameof(VDistanceWithHeader));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double vSensorOffset = 0;
        /// <summary>
        /// Added to the position in SetFilmPosAt01, subtracted in FilmPosAt01Event, and pushed to
        /// the device as a positive offset.
        /// </summary>
        public double VSensorOffset
        {
            get
            {
                return vSensorOffset;
            }
            set
            {
                if (vSensorOffset == value)
                    return;
                vSensorOffset = value;
                this.OnPropertyChanged(nameof(VSensorOffset));
            }
        }


        /// <summary>
        /// 脉冲次数
        /// </summary>
        int RCnt = 0;
        /// <summary>
        /// 脉冲次数换算位置的起始位置
        /// </summary>
        double BaseFilmPosition = 0;


        #endregion


        #region 接口函数

        BriveNia.LanrotecAD7 lanrotecAd;
        /// <summary>
        /// Must run before any other member that uses lanrotecAd. The in-use values are copied last;
        /// those property names are not handled by FilmPositionDetect_PropertyChanged, so no offset
        /// is sent at start-up.
        /// </summary>
        public void Init(BriveNia.LanrotecAD7 lanrotecAd)
        {
            // Set first, because InitRoundFilmVelocity and updateIsRunning both use it.
            this.lanrotecAd = lanrotecAd;
            this.lanrotecAd.PropertyChanged += LanrotecAd_PropertyChanged;

            //累计速度计算
            this.InitRoundFilmVelocity();
            //注册外部输入变化
            lanrotecAd.IStatusChangedEvent += this.mLanrotecAD_IStatusChangedEvent;

            //参数修改
            this.PropertyChanged += this.FilmPositionDetect_PropertyChanged;

            //启动状态修正
            updateIsRunning();

            //默认值修正
            this.VDistanceWithHeaderInUsed = VDistanceWithHeader;
            this.VSensorOffsetInUsed = VSensorOffset;
        }


        /// <summary>
        /// Does nothing outside EN2 mode. Bit index 2 corresponds to output 3.
        /// </summary>
        void updateIsRunning()
        {
            if (this.FilmVSrc != FilmVSRC.EN2)
                return;

            this.IsRunning = MyBase.CHECKBIT(lanrotecAd.OStatus, OutIdxOfPosition2OnOff - 1);
        }

        /// <summary>
        /// In ROUND mode every device change is ignored here, including OStatus.
        /// </summary>
        private void LanrotecAd_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.FilmVSrc != FilmVSRC.EN2)
                return;

            if (e.PropertyName == nameof(lanrotecAd.Speed2))
            {
                // Example: Encoder2_mmpp 0.1 and Speed2 1000 give 0.1 per second, which the ×60
                // turns into 6.
                double mm_sec = Pos2ToFilmPos(lanrotecAd.Speed2);
                mm_sec *= 60; //换算到mm/min
                FilmVelocity = mm_sec;
            }
            else if (e.PropertyName == nameof(lanrotecAd.Position2))
            {
                double filmPos = Pos2ToFilmPos(lanrotecAd.Position2);
                FilmPosition = filmPos;
            }
            else if (e.PropertyName == nameof(lanrotecAd.OStatus))
            {
                updateIsRunning();
            }
        }

        /// <summary>
        /// Runs in either source mode. Example: VDistanceWithHeader going from 0 to 2 with
        /// Encoder2_mmpp 0.1 sends SetPos2Offset(-20000). Updating the InUsed value raises a
        /// property name this handler ignores, so it does not recurse. The two offsets have
        /// opposite signs.
        /// </summary>
        private void FilmPositionDetect_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VDistanceWithHeader))
            {
                int hOffset = FilmPosToPos2(VDistanceWithHeader - VDistanceWithHeaderInUsed);
                lanrotecAd.SetPos2Offset(-hOffset);
                VDistanceWithHeaderInUsed = VDistanceWithHeader;
            }
            else if (e.PropertyName == nameof(VSensorOffset))
            {
                int vOffset = FilmPosToPos2(VSensorOffset - VSensorOffsetInUsed);
                lanrotecAd.SetPos2Offset(vOffset);
                VSensorOffsetInUsed = VSensorOffset;
            }
        }




        /// <summary>
        /// Acts only on a change of input 12 to on, and uses the Position2 captured in the event
        /// arguments.
        /// </summary>
        private void mLanrotecAD_IStatusChangedEvent(object sender, BriveNia.IStatusChangedEventArgs e)
        {
            //判断是否位置确定
            if (MyBase.CHECKBIT(e.IChanged, InIdxOfVSensor - 1))
            {
                if (MyBase.CHECKBIT(e.IStatus, InIdxOfVSensor - 1))
                {
                    FilmPosAt01Event?.Invoke(this, new FilmPosAt01EventArgs { filmPos = Pos2ToFilmPos(e.Position2) - VSensorOffset });
                }
            }
        }
        #endregion

        #region 累计速度计算-编码器R

        #region 变量定义


        private DispatcherTimer round_t;
        private DateTime dtRound;

        #endregion

        #region 事件注册

        /// <summary>
        /// Creates the timer without starting it; the first pulse that leaves a kept timestamp
        /// starts it.
        /// </summary>
        private void InitRoundFilmVelocity()
        {
            round_t = new DispatcherTimer();
            round_t.Interval = TimeSpan.FromSeconds(1);
            round_t.Tick += round_t_Tick;
            lanrotecAd.IStatusChangedEvent += this.mLanrotecAD_IStatusChangedEvent_round;
        }
        #endregion


        /// <summary>
        /// Counts a pulse on a change of input 0x0b to off. When no earlier timestamp is held, the
        /// pulse only records its time and moves neither speed nor position.
        /// </summary>
        private void mLanrotecAD_IStatusChangedEvent_round(object sender, BriveNia.IStatusChangedEventArgs e)
        {
            if (this.FilmVSrc != FilmVSRC.ROUND)
                return;

            //如果R的变化对应的状态为OFF，则退出
            if (!MyBase.CHECKBIT(e.IChanged, InIdxOfRound - 1))
                return;
            if (MyBase.CHECKBIT(e.IStatus, InIdxOfRound - 1) == true)
                return;

            DateTime tm = e.Time;
            // A pulse time that is not later than the last one is ignored, which avoids a zero or
            // negative interval.
            if (tm <= this.dtRound)
                return;


            if (this.dtRound != DateTime.MinValue)
            {
                // Example: MmOfR 377 and pulses 0.5 s apart give 0.377/(0.5/60) ≈ 45.24 per
                // minute. Anything below 2 counts as stopped: the timestamp is cleared, so the
                // next pulse only restarts timing and RCnt is not advanced.
                double mm_min = (double)this.MmOfR / 1000 / (tm - this.dtRound).TotalMinutes;
                if (mm_min < 2)
                {
                    tm = DateTime.MinValue;
                    mm_min = 0;
                }

                this.FilmVelocity = mm_min;

                //数脉冲次数计算
                if (mm_min > 0)
                {
                    RCnt++;
                    this.FilmPosition = RCnt * this.MmOfR / 1000 + BaseFilmPosition;
                }
            }


            // The timer is started only while a timestamp is held.
            this.dtRound = tm;
            if (this.dtRound != DateTime.MinValue)
            {
                if (!round_t.IsEnabled)
                    round_t.Start();
            }
        }


        /// <summary>
        /// Treats "now" as if the next pulse had just arrived, but only lowers the speed, and only
        /// when it falls by more than 1, so the speed decays after pulses stop. Example: with a
        /// last speed of 45.24, after 10 s the speed becomes 0.377/(10/60) ≈ 2.26, and after 20 s
        /// about 1.13 is below 2, so it becomes 0 and the timer stops.
        /// </summary>
        private void round_t_Tick(object sender, EventArgs e)
        {
            if (this.FilmVSrc != FilmVSRC.ROUND)
            {
                round_t.Stop();
                return;
            }

            if (this.dtRound == DateTime.MinValue)
            {
                round_t.Stop();
                return;
            }

            DateTime tm = DateTime.Now;
            if (tm <= this.dtRound)
                return;



            double mm_min = (double)this.MmOfR / 1000 / (tm - this.dtRound).TotalMinutes;
            if (mm_min < this.FilmVelocity - 1)
            {
                if (mm_min < 2)
                {
                    this.dtRound = DateTime.MinValue;
                    mm_min = 0;
                }

                this.FilmVelocity = mm_min;
            }


            //数脉冲次数换算
            double pos = this.RCnt * this.MmOfR / 1000 + BaseFilmPosition;
            // The extension is capped at one pulse distance, so the position never passes where
            // the next pulse would put it. FilmPosition is only ever raised here.
            double pos_extend = (tm - this.dtRound).TotalMinutes * this.FilmVelocity;
            if (pos_extend > this.MmOfR / 1000)
                pos_extend = this.MmOfR / 1000;
            pos += pos_extend;

            if (this.FilmPosition < pos)
                this.FilmPosition = pos;

            if (this.dtRound == DateTime.MinValue)
            {
                round_t.Stop();
            }

        }
        #endregion



        #region 重置位置

        /// <summary>
        /// 薄膜位置置零
        /// </summary>
        public void Reset(double filmPos)
        {
            // In EN2 mode the device position is written directly. Example: filmPos -1.5 with
            // Encoder2_mmpp 0.1 gives Position2 -15000. In ROUND mode the pulse count restarts
            // from the given base, while the last pulse time is kept.
            if (this.FilmVSrc == FilmVSRC.EN2)
            {
                int p2 = (int)(filmPos * 1000 / Encoder2_mmpp);
                lanrotecAd.Position2 = p2;
            }
            else
            {
                RCnt = 0;
                BaseFilmPosition = filmPos;
                this.FilmPosition = BaseFilmPosition;
            }

            this.HasReset = true;
        }

        /// <summary>
        /// Sets the position to the negative of VDistanceWithHeader.
        /// </summary>
        public void Reset()
        {
            Reset(-VDistanceWithHeader);
        }

        /// <summary>
        /// 仅在编辑器-手动控制-膜当前位置退出时调用
        /// 解决手动控制-膜检测复位失效的问题
        /// </summary>
        public void ClearResetState()
        {
            this.HasReset = false;
        }

        #endregion


        #region 膜当前位置修改

        /// <summary>
        /// Adds VSensorOffset, which reverses the subtraction made when FilmPosAt01Event is raised.
        /// </summary>
        public void SetFilmPosAt01(double filmPos)
        {
            filmPos += VSensorOffset;

            int pos2 = FilmPosToPos2(filmPos);

            lanrotecAd.SetPos2At01(pos2, false);
        }



        /// <summary>
        /// The int cast truncates toward zero. This is the inverse of Pos2ToFilmPos.
        /// </summary>
        int FilmPosToPos2(double filmPos)
        {
            return (int)(filmPos * 1000 / Encoder2_mmpp);
        }

        double Pos2ToFilmPos(int pos2)
        {
            return pos2 * Encoder2_mmpp / 1000;
        }

        #endregion


        #region 暂停和启动

        /// <summary>
        /// In ROUND mode only the flag changes, and roller pulses are still counted.
        /// </summary>
        public void Stop()
        {
            if (this.FilmVSrc == FilmVSRC.EN2)
                lanrotecAd.SetOutputBit(OutIdxOfPosition2OnOff - 1, false);

            IsRunning = false;
        }

        public void Start()
        {
            if (this.FilmVSrc == FilmVSRC.EN2)
                lanrotecAd.SetOutputBit(OutIdxOfPosition2OnOff - 1, true);

            IsRunning = true;
        }
        #endregion


    }
}
