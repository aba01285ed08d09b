/*
 * Tests the reflection-based remote object layer with a small counter service. ICounterService
 * declares a notifying property, a pushed event and an asynchronous call. Counter implements it on
 * the server, and CounterClient mirrors it over a connection. The first test checks property sync
 * in both directions, a call's result and a pushed event. The second uses a bare TcpListener to
 * check that the client notices a dropped socket and connects again.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using FObjBase;
using FObjBase.Reflect;
using Xunit;

namespace LANROTEC.Tests
{
    public class CountArgs : EventArgs
    {
        public int N { get; set; }
    }

    public interface ICounterService : INotifyPropertyChanged
    {
        int Count { get; set; }

        /// <summary>
        /// Push names CountArgs as the argument type of the pushed event; the client's
        /// Trigger_Reached takes that same type.
        /// </summary>
        [Push(typeof(CountArgs))]
        event EventHandler Reached;

        /// <summary>
        /// Call names int as the result type; the result comes back through asyncDelegate, not
        /// through a return value.
        /// </summary>
        [Call(typeof(int))]
        void Add(int a, int b, AsyncCBHandler asyncDelegate, object asyncContext);
    }

    public class Counter : ICounterService
    {
        int count;
        /// <summary>
        /// Notifies on every set, even when the value is unchanged.
        /// </summary>
        public int Count { get { return count; } set { count = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count))); } }
        public event EventHandler Reached;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Answers at once by passing a + b to the callback, so Add(2, 3) gives 5.
        /// </summary>
        public void Add(int a, int b, AsyncCBHandler asyncDelegate, object asyncContext) { asyncDelegate(asyncContext, a + b); }
        public void Fire(int n) { Reached?.Invoke(this, new CountArgs { N = n }); }
    }

    public class CounterClient : Reflect_SeviceClient, ICounterService
    {
        /// <summary>
        /// Tells the base class which interface to reflect over.
        /// </summary>
        protected override Type InterfaceType => typeof(ICounterService);
        public CounterClient(uint id, string connName) : base(id, connName) { }
        int count;
        /// <summary>
        /// Notifies only when the value actually changes.
        /// </summary>
        public int Count { get { return count; } set { if (count != value) { count = value; NotifyPropertyChanged(); } } }
        public event EventHandler Reached;
        public void Trigger_Reached(CountArgs e) { Reached?.Invoke(this, e); }
        /// <summary>
        /// Sends the arguments as an anonymous object whose member names match Add's parameter
        /// names.
        /// </summary>
        public void Add(int a, int b, AsyncCBHandler asyncDelegate, object asyncContext) { Call(nameof(Add), new { a, b }, asyncDelegate, asyncContext); }
    }

    public class FObjBaseTests
    {
        [Fact]
        public void ReflectClientMirrorsSetsCallsAndReceivesPushes()
        {
            int port = TestPoll.FreePort();
            var server = new Counter { Count = 3 };
            TestPoll.Do(() =>
            {
                // Object id 7000 is used by both the proxy and the client, which pairs them.
                new Reflect_Proxy(0, 7000, typeof(ICounterService), server);
                FObjSys.Current.Start_Conn_Server(new IPEndPoint(IPAddress.Loopback, port));
                FObjServiceClientManager.Instance.ConnAddrs.Add(new ConnAddr { ConnName = "counter", Addr = $"127.0.0.1:{port}" });
            });
            var client = TestPoll.Get(() => new CounterClient(7000, "counter"));
            // The client's count starts at 0, so seeing 3 shows the server's state was pulled on
            // connect.
            TestPoll.WaitFor(() => client.IsConnected && client.Count == 3);

            TestPoll.Do(() => server.Count = 5);
            TestPoll.WaitFor(() => client.Count == 5);

            TestPoll.Do(() => client.Count = 9);
            TestPoll.WaitFor(() => server.Count == 9);

            object sum = null;
            TestPoll.Do(() => client.Add(2, 3, (ctx, ret) => sum = ret, null));
            TestPoll.WaitFor(() => Equals(sum, 5));

            CountArgs got = null;
            client.Reached += (s, e) => got = (CountArgs)e;
            TestPoll.Do(() => server.Fire(4));
            TestPoll.WaitFor(() => got != null && got.N == 4);
        }

        [Fact]
        public void ClientReportsLostConnectionAndReconnects()
        {
            // Port 0 lets the system choose a free port, which is then read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            FObjServiceClientManager.Instance.ConnAddrs.Add(new ConnAddr { ConnName = "flaky", Addr = $"127.0.0.1:{port}" });
            var client = TestPoll.Get(() => new CounterClient(7001, "flaky"));

            // AcceptSocket blocks until the client dials in. Closing the socket must clear
            // IsConnected, and the client must then connect again for the second accept to return.
            var first = listener.AcceptSocket();
            TestPoll.WaitFor(() => client.IsConnected);
            first.Close();
            TestPoll.WaitFor(() => !client.IsConnected);
            var second = listener.AcceptSocket();
            TestPoll.WaitFor(() => client.IsConnected);
            second.Close();
            listener.Stop();
        }
    }
}
