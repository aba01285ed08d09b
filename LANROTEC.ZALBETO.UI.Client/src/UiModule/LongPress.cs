/*
 * Turns pressing and holding a UI element into a progress value and a LongClick callback. Init
 * hooks the element's preview mouse and touch down/up events. A press resets Progress, restarts a
 * stopwatch and starts a 0.1 s DispatcherTimer whose ticks convert elapsed time into Progress out
 * of Max. Once IntervalMs has elapsed the timer stops and LongClick fires; a release stops ticking
 * and, one reset-timer tick later, returns Progress to 0. Change notifications for Progress, IsOK
 * and IsRunning let bound views draw the indicator.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace LANROTEC.ZALBETO.UI.Client.UiModule
{
    /// <summary>
    /// 实现长按操作的类
    /// </summary>
    public class LongPress : INotifyPropertyChanged
    {
        public LongPress()
        {
            t.Tick += T_Tick;
            // Progress is recomputed only on these ticks, so it advances in steps of about Max *
            // 100 / IntervalMs, 18 with the defaults.
            t.Interval = TimeSpan.FromSeconds(0.1);

            t_reset.Tick += T_reset_Tick;
            // Delays clearing after release by one tick, so the last progress stays visible for
            // about 0.1 s.
            t_reset.Interval = TimeSpan.FromSeconds(0.1);
        }

        private void T_reset_Tick(object sender, EventArgs e)
        {
            // The reset timer is one-shot: it clears progress and then stops itself.
            Reset();
            t_reset.Stop();
        }

        public void Init(UIElement element)
        {
            // Mouse and touch presses go to the same handlers.
            element.PreviewMouseDown += (s, e) => { button_MouseDown(); };
            element.PreviewTouchDown += (s, e) => { button_MouseDown(); };

            element.PreviewMouseUp += (s, e) => { button_MouseUp(); };
            element.PreviewTouchUp += (s, e) => { button_MouseUp(); };

            // The element is kept as the sender passed to LongClick.
            this.element = element;
        }

        /// <summary>
        /// Invoked with the element as sender and null event args when progress reaches Max.
        /// </summary>
        public RoutedEventHandler LongClick;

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

                // IsOK and IsRunning are computed from Progress, so their notifications are raised
                // with it.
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
                // IsOK compares against Max, so it changes when Max does.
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
        int max = 360;

        #region 按住后开始计时几秒钟再编程进度条
        int intervalMs = 2000;

        UIElement element;
        Stopwatch stopwatch = new Stopwatch();
        DispatcherTimer t = new DispatcherTimer();
        DispatcherTimer t_reset = new DispatcherTimer();
        public void button_MouseDown()
        {
            Progress = 0;
            stopwatch.Restart();
            t.Start();
        }
        public void button_MouseUp()
        {
            // Progress is not cleared here; t_reset clears it on its next tick.
            t.Stop();
            t_reset.Start();
        }

        private void T_Tick(object sender, EventArgs e)
        {
            var time = stopwatch.Elapsed;

            //每0.1秒刷新，经过IntervalMs进度达到最大值
            double percent = Max * time.TotalMilliseconds / IntervalMs;

            if (percent >= Max)
            {
                // Clamps to Max and stops both the stopwatch and the timer, so LongClick fires
                // only once per press.
                Progress = Max;

                stopwatch.Stop();
                t.Stop();

                LongClick?.Invoke(element, null);
            }
            else
            {
                // Truncation keeps Progress below Max until the threshold is crossed, so IsOK
                // becomes true only in the branch above.
                Progress = (int)percent;
            }
        }

        public void Reset()
        {
            Progress = 0;
        }

        #endregion

    }
}
