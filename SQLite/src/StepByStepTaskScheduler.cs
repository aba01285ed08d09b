/*
 * Runs queued tasks one at a time, in arrival order, on a single loop started when the scheduler
 * is built. Current, Default and Instance all return that one instance. Queued tasks go into a
 * blocking queue that Run drains.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;

namespace SQLite
{
    public class StepByStepTaskScheduler : TaskScheduler
    {
        public static TaskScheduler Current { get; } = new StepByStepTaskScheduler();

        public static TaskScheduler Default { get; } = Current;

        public static StepByStepTaskScheduler Instance { get; } = (StepByStepTaskScheduler)Current;

        private readonly BlockingCollection<Task> m_queue = new BlockingCollection<Task>();

        private StepByStepTaskScheduler()
        {
            Task.Factory.StartNew(Run);
        }


        private void Run()
        {
            Task t;
            // A timeout of -1 waits indefinitely; the loop ends only once the queue is completed
            // and empty.
            while (m_queue.TryTake(out t, -1))
            {
                TryExecuteTask(t);
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return m_queue;
        }

        /// <summary>
        /// Exposes the live queue itself, not a copy.
        /// </summary>
        public BlockingCollection<Task> ScheduledTasks
        {
            get { return m_queue; }
        }

        protected override void QueueTask(Task task)
        {
            m_queue.Add(task);
        }

        /// <summary>
        /// Refusing inlining sends every task through the queue, preserving one-at-a-time order.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }
    }
}
