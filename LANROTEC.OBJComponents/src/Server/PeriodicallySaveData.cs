/*
 * Builds a sample every IntervalSec seconds and hands samples to SaveList. The first sample is
 * saved at once and opens a 20-second window, and later samples are buffered. When the window
 * ends, the buffer is saved as one batch. If the buffer is empty, the window stops, so the next
 * sample is again saved at once.
 */
using FObjBase;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LANROTEC.OBJComponents.Server
{
    public class PeriodicallySaveData<T>
    {
        public int IntervalSec = 5;
        public Action<List<T>> SaveList;
        public Func<T> CreateData;

        // 上次保存时间
        private Stopwatch stopwatch_interval = new Stopwatch();

        // 存储最近20秒的数据
        private Stopwatch stopwatch_1min = new Stopwatch();
        private List<T> dbWidths_1min = new List<T>();


        public void Init(int intervalSec, Action<List<T>> saveList, Func<T> createData)
        {
            IntervalSec = intervalSec;
            SaveList = saveList;
            CreateData = createData;
            // OnPoll runs about once per second, so times are only accurate to that tick.
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.LAUNCH, OnPoll, TimeSpan.FromSeconds(1));

        }

        private void OnPoll()
        {
            // The window check runs before sampling. With IntervalSec 5, a sample at t is saved
            // alone, and samples near t+5, t+10 and t+15 are buffered. Near t+20 those three are
            // saved first, and then the new sample goes into the next window.
            if (stopwatch_1min.IsRunning && stopwatch_1min.Elapsed >= TimeSpan.FromSeconds(20))
            {
                if (dbWidths_1min.Count > 0)
                {
                    // The same list instance is cleared right after the call, so SaveList must
                    // copy anything it keeps.
                    SaveList.Invoke(dbWidths_1min);
                    dbWidths_1min.Clear();
                    stopwatch_1min.Restart();
                }
                else
                {
                    stopwatch_1min.Reset();
                }
            }


            if (!stopwatch_interval.IsRunning)
            {
                // The first tick only starts timing, so the first sample comes IntervalSec seconds
                // later.
                stopwatch_interval.Start();
            }
            else if (stopwatch_interval.Elapsed >= TimeSpan.FromSeconds(IntervalSec))
            {
                stopwatch_interval.Restart();
                var data = CreateData.Invoke();
                if (data == null)
                {
                    // A null sample is dropped, but the interval has already restarted.
                    return;
                }
                if (!stopwatch_1min.IsRunning)
                {
                    SaveList.Invoke(new List<T>() { data });
                    stopwatch_1min.Start();
                }
                else
                {
                    dbWidths_1min.Add(data);
                }

            }
        }
    }
}
