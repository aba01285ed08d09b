/*
 * Starts one background thread that runs PollModule.Current's loop. Do and Get run code on that
 * thread through its Dispatcher, WaitFor polls a condition there, and FreePort picks a loopback
 * port. The static constructor returns only after the thread has taken PollModule.Current, so
 * calls made right after it find that module.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FObjBase;

namespace LANROTEC.Tests
{
    /// <summary>
    /// Runs the PollModule loop on its own thread, as a server's start does, and lets a test act on that thread.
    /// </summary>
    public static class TestPoll
    {
        static TestPoll()
        {
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                var pollModule = PollModule.Current;
                ready.Set();
                pollModule.Run();
            });
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
        }

        public static void Do(Action action)
        {
            PollModule.Current.Dispatcher.Invoke(action);
        }

        public static T Get<T>(Func<T> func)
        {
            return (T)PollModule.Current.Dispatcher.Invoke(func);
        }

        public static void WaitFor(Func<bool> condition, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            // The condition is evaluated on the poll thread every 20 ms. A TimeoutException ends
            // the wait once more than ms milliseconds have passed.
            while (!Get(condition))
            {
                if (sw.ElapsedMilliseconds > ms)
                    throw new TimeoutException("condition not met");
                Thread.Sleep(20);
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is stopped so the port is free again for the caller to bind.
            listener.Stop();
            return port;
        }
    }
}
