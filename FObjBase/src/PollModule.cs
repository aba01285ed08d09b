/*
 * Runs queued and scheduled work on one thread, the one that first reads PollModule.Current,
 * driven by a 10 ms WPF DispatcherTimer on that thread's dispatcher. Each tick drains actions
 * posted from any thread, then runs due periodic handlers, expired delayed handlers and one-shot
 * handlers. Each handler runs inside its own try/catch. PollDispatcher lets another thread block
 * until its call has run here, and a service program calls Run to keep the dispatcher loop going.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace FObjBase
{
    /// <summary>
    /// 轮询: 在创建它的线程 (服务程序的主线程, 或者 UI 线程) 上, 每个节拍执行登记的工作
    /// </summary>
    public class PollModule
    {
        public delegate void PollHandler();

        public enum POLL_CONFIG
        {
            /// <summary>
            /// 周期执行
            /// </summary>
            ADD,
            /// <summary>
            /// 延时执行
            /// </summary>
            LAUNCH,
            GENERAL,
            PLC,
            BASE_200MS
        }

        class PollItem
        {
            public PollHandler handler;
            public TimeSpan interval;
            public DateTime time;
        }

        static PollModule current;
        /// <summary>
        /// The first thread to read Current becomes the poll thread, because the constructor
        /// captures that thread and its dispatcher; CompareExchange keeps a single published
        /// instance.
        /// </summary>
        public static PollModule Current
        {
            get
            {
                if (current == null)
                    Interlocked.CompareExchange(ref current, new PollModule(), null);
                return current;
            }
        }

        /// <summary>
        /// 在轮询线程上执行
        /// </summary>
        public PollDispatcher Dispatcher { get; }

        readonly TimeSpan baseTick = TimeSpan.FromMilliseconds(10);
        Thread thread;
        System.Windows.Threading.Dispatcher wpfDispatcher;
        ConcurrentQueue<Action> posts = new ConcurrentQueue<Action>();
        List<PollItem> periodics = new List<PollItem>();
        Dictionary<Tuple<object, int>, PollItem> delays = new Dictionary<Tuple<object, int>, PollItem>();
        Dictionary<Tuple<object, int>, PollHandler> justOnces = new Dictionary<Tuple<object, int>, PollHandler>();

        PollModule()
        {
            thread = Thread.CurrentThread;
            wpfDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            Dispatcher = new PollDispatcher(this);
            // The timer fires only while this thread runs a dispatcher loop, either the
            // application's UI loop or Run.
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal, wpfDispatcher);
            timer.Interval = baseTick;
            timer.Tick += (s, e) => OnTick();
            timer.Start();
        }

        internal bool IsPollThread { get { return Thread.CurrentThread == thread; } }

        /// <summary>
        /// 服务程序: 在创建线程上一直运行轮询, 直到 Stop()
        /// </summary>
        public void Run()
        {
            // Must be called on the poll thread; it blocks in the WPF dispatcher loop, which
            // drives the timer, until Stop shuts it down.
            SynchronizationContext.SetSynchronizationContext(new PollSynchronizationContext(this));
            System.Windows.Threading.Dispatcher.Run();
        }

        public void Stop()
        {
            // The request is queued, and Run returns once the dispatcher has processed it.
            wpfDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
        }

        /// <summary>
        /// 任何线程: 下一个节拍在轮询线程执行
        /// </summary>
        internal void Post(Action action)
        {
            posts.Enqueue(action);
        }

        /// <summary>
        /// 下一个节拍执行一次; 同一 owner 与 markno, 执行前多次登记只执行一次
        /// </summary>
        public void Poll_JustOnce(PollHandler h, object owner, int markno)
        {
            // A later registration with the same key before the tick replaces the earlier handler,
            // so only the last one runs.
            lock (justOnces)
                justOnces[Tuple.Create(owner, markno)] = h;
        }

        public void Poll_Config(PollHandler h)
        {
            Poll_Config(POLL_CONFIG.GENERAL, h);
        }

        public void Poll_Config(POLL_CONFIG c, PollHandler h)
        {
            // BASE_200MS maps to 200 ms; every other kind gets the 10 ms base tick.
            Poll_Config(c, h, c == POLL_CONFIG.BASE_200MS ? TimeSpan.FromMilliseconds(200) : baseTick);
        }

        /// <summary>
        /// 每 interval 执行
        /// </summary>
        public void Poll_Config(POLL_CONFIG c, PollHandler h, TimeSpan interval)
        {
            lock (periodics)
                periodics.Add(new PollItem() { handler = h, interval = interval, time = DateTime.Now + interval });
        }

        /// <summary>
        /// delay 之后执行一次; 同一 owner 与 markno 再登记, 重新计时
        /// </summary>
        public void Poll_Config(POLL_CONFIG c, PollHandler h, TimeSpan delay, bool isOnce, bool isSync, object owner, int markno, bool isReplace)
        {
            lock (delays)
                delays[Tuple.Create(owner, markno)] = new PollItem() { handler = h, time = DateTime.Now + delay };
        }

        void OnTick()
        {
            // The loop continues until the queue is empty, so actions enqueued while draining also
            // run in this tick.
            while (posts.TryDequeue(out Action action))
                Do(() => action());

            DateTime now = DateTime.Now;
            List<PollItem> items;
            lock (periodics)
                items = periodics.Where(p => p.time <= now).ToList();
            foreach (var p in items)
            {
                // The next due time counts from now, so a late tick shifts the schedule instead of
                // causing catch-up runs: interval 200 ms, due at 1000, run at 1013, next due 1213.
                p.time = now + p.interval;
                Do(p.handler);
            }

            lock (delays)
            {
                var keys = delays.Where(kv => kv.Value.time <= now).Select(kv => kv.Key).ToList();
                items = keys.Select(k => delays[k]).ToList();
                // Entries are removed under the lock before running, so a handler can register its
                // own key again for a new delay without it being deleted.
                foreach (var k in keys)
                    delays.Remove(k);
            }
            foreach (var p in items)
                Do(p.handler);

            List<PollHandler> handlers;
            lock (justOnces)
            {
                handlers = justOnces.Values.ToList();
                // Snapshot and clear before running, so a handler that registers again is queued
                // for the next tick, not this one.
                justOnces.Clear();
            }
            foreach (var h in handlers)
                Do(h);
        }

        static void Do(PollHandler h)
        {
            try
            {
                h();
            }
            catch (Exception e)
            {
                //一个工作出错, 不影响其它工作
                Console.Error.WriteLine(e);
            }
        }

        class PollSynchronizationContext : SynchronizationContext
        {
            PollModule pollModule;
            public PollSynchronizationContext(PollModule pollModule)
            {
                this.pollModule = pollModule;
            }
            public override void Post(SendOrPostCallback d, object state)
            {
                pollModule.Post(() => d(state));
            }
        }
    }

    /// <summary>
    /// 在轮询线程执行调用, 并等待它完成
    /// </summary>
    public class PollDispatcher
    {
        PollModule pollModule;

        internal PollDispatcher(PollModule pollModule)
        {
            this.pollModule = pollModule;
        }

        /// <summary>
        /// On the poll thread the method runs directly, since waiting there would block the only
        /// thread that drains the queue. Elsewhere the call is posted and the caller waits; an
        /// exception is rethrown on the caller wrapped in TargetInvocationException, as
        /// DynamicInvoke produces. The poll thread's dispatcher loop must be running for the wait
        /// to end.
        /// </summary>
        public object Invoke(Delegate method, params object[] args)
        {
            if (pollModule.IsPollThread)
                return method.DynamicInvoke(args);
            object ret = null;
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                pollModule.Post(() =>
                {
                    try
                    {
                        ret = method.DynamicInvoke(args);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw error;
            return ret;
        }
    }
}
