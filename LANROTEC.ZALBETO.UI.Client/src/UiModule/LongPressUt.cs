/*
 * Holds the same long-press progress state as LongPress: Progress, Max and IntervalMs with change
 * notifications, plus the derived IsOK and IsRunning flags. It has no timers or input handling, so
 * its values change only when callers set them.
 */
using System;
using System.ComponentModel;

namespace LANROTEC.ZALBETO.UI.Client.UiModule
{
    public class LongPressUt : INotifyPropertyChanged
    {


        /// <summary>
        /// 进度 0~Max
        /// </summary>
        public int Progress
        {
            get => progress;
            set
            {
                if (progress == value) return;

                progress = value;

                // Progress changes also notify IsOK and IsRunning because both are computed from
                // it.
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsOK)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsRunning)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Progress)));
            }
        }
        
        /// <summary>
        /// 长按时间达到预定值
        /// </summary>
        public bool IsOK => Progress == Max;

        /// <summary>
        /// 长按进行中
        /// </summary>
        public bool IsRunning => Progress > 0;
        /// <summary>
        /// 进度最大值，默认360
        /// </summary>
        public int Max
        {
            get => max;
            set
            {
                if (max == value) return;

                max = value;
                // IsOK depends on Max, so it is notified as well.
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsOK)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Max)));
            }
        }

        /// <summary>
        /// 进度达到最大值所需的时间 ms，默认2000
        /// </summary>
        public int IntervalMs
        {
            get => intervalMs;
            set
            {
                if (intervalMs == value) return;

                intervalMs = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IntervalMs)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs) => PropertyChanged?.Invoke(this, eventArgs);


        int progress;
        /// <summary>
        /// With Max 360 and Progress starting at 0, IsRunning and IsOK both start false.
        /// </summary>
        int max = 360;

        #region 按住后开始计时几秒钟再编程进度条
        int intervalMs = 2000;

        #endregion



    }
}
