/*
 * Gauge modes on the server side. GM_Base registers a general poll callback in its constructor
 * that runs OnPoll only while IsRunning, which Start and Stop toggle, and it offers helpers to
 * raise property and error events. GM_Fix listens to the AD board's time-grid batches and converts
 * each AD through the injected converter. It then updates the shared DynArea with the latest
 * reading and passes the ADs and thicknesses to every registered handler.
 */
using System;
using System.ComponentModel;
using BriveNia;
using FObjBase;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;

namespace LANROTEC.Thick.Base.Server
{
    /// <summary>
    /// 测量模式的基类: 运行时, 每个轮询节拍调用 OnPoll
    /// </summary>
    public abstract class GM_Base : IGageMode, INotifyErrorArisen
    {
        protected LanrotecAD7 mLanrotecAD;

        public CTRL_STATE GMState { get; protected set; }

        public bool IsRunning { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public event ErrorArisenEventHander ErrorArisenEvent;

        public GM_Base(LanrotecAD7 flyad)
        {
            mLanrotecAD = flyad;
            // Registered once here; Stop does not unregister the callback, it only makes it skip
            // OnPoll.
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.GENERAL, () =>
            {
                if (IsRunning)
                    OnPoll();
            });
        }

        public virtual bool Start()
        {
            IsRunning = true;
            return true;
        }

        public virtual void Stop()
        {
            IsRunning = false;
        }

        protected virtual void OnPoll()
        {
        }

        protected void NotifyError(int errno)
        {
            // The error number is cast to byte, so values above 255 wrap (256 becomes 0).
            ErrorArisenEvent?.Invoke(this, new ErrorArisenEventArgs() { Errno = (byte)errno });
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// 定点测量: 板卡的每批 AD 转为厚度, 推送给登记的处理者, 并更新 DynArea
    /// </summary>
    public class GM_Fix : GM_Base, IFixService
    {
        DynArea mDynArea;
        AD2ThickHandler mAD2Thick;
        event FixEventHandler fixEvent;

        /// <summary>
        /// 不在运行时, 丢弃数据
        /// </summary>
        public bool IsIgnoreDataWhenIdle { get; set; } = true;

        public GM_Fix(LanrotecAD7 flyad) : base(flyad)
        {
            GMState = CTRL_STATE.FIX;
            flyad.TimeGridEvent += flyad_TimeGridEvent;
        }

        /// <summary>
        /// Must be called before any data is processed, because the event handler uses both the
        /// converter and DynArea without null checks.
        /// </summary>
        public void Init(DynArea dynArea, AD2ThickHandler AD2Thick)
        {
            mDynArea = dynArea;
            mAD2Thick = AD2Thick;
        }

        public void RegistTimeGridEvent(FixEventHandler handler)
        {
            fixEvent += handler;
        }

        public void UnRegistTimeGridEvent(FixEventHandler handler)
        {
            fixEvent -= handler;
        }

        void flyad_TimeGridEvent(object sender, TimeGridEventArgs e)
        {
            // With the default setting, batches that arrive while the mode is stopped are dropped
            // before conversion.
            if (IsIgnoreDataWhenIdle && !IsRunning)
                return;
            int[] ads = e.Data;
            double[] thicks = new double[ads.Length];
            for (int i = 0; i < ads.Length; i++)
            {
                int thick = mAD2Thick(ads[i]);
                // The converter's integer result is divided by 100, so 12345 becomes 123.45;
                // invalid results become NaN.
                thicks[i] = Misc.MyBase.ISVALIDATA(thick) ? thick / 100.0 : double.NaN;
            }
            // DynArea gets the last AD of the batch. Its Thick keeps the undivided integer and is
            // left unchanged when that AD does not convert to a valid value.
            mDynArea.AD = ads[ads.Length - 1];
            mDynArea.ADMax = mLanrotecAD.ADMax;
            int last = mAD2Thick(mDynArea.AD);
            if (Misc.MyBase.ISVALIDATA(last))
                mDynArea.Thick = last;
            fixEvent?.Invoke(this, new FixEventArgs() { ADs = ads, thicks = thicks, ts = e.Ts, time = e.Time });
        }
    }
}
