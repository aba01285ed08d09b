// Stand-in for the PLCs of plcgroup.json (a device this machine lacks): serves Modbus TCP on 127.0.0.1
// through the project's own LANROTEC.Modbus.WithThread.ServerTCP, keeps the holding registers and coils
// written to it and answers reads from them.
using System;
using System.Net;
using System.Threading;
using LANROTEC.Modbus.WithThread;

namespace PlcServer
{
    public class PlcMemory
    {
        public ushort[] Regs = new ushort[65536];
        public bool[] Coils = new bool[65536];
        public ServerTCP Server { get; }

        public PlcMemory(IPEndPoint ep)
        {
            Server = new ServerTCP(ep, (addr, values) =>
            {
                lock (this)
                {
                    if (values is ushort[] regs) Array.Copy(Regs, addr, regs, 0, regs.Length);
                    else if (values is bool[] coils) Array.Copy(Coils, addr, coils, 0, coils.Length);
                }
            }, (addr, values) =>
            {
                lock (this)
                {
                    if (values is ushort[] regs) Array.Copy(regs, 0, Regs, addr, regs.Length);
                    else if (values is bool[] coils) Array.Copy(coils, 0, Coils, addr, coils.Length);
                }
            });
            Server.Start();
        }
    }

    static class Program
    {
        /// <summary>
        /// PlcServer.exe [port]: one PLC on 127.0.0.1:port (default 502)
        /// </summary>
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 502;
            new PlcMemory(new IPEndPoint(IPAddress.Loopback, port));
            Console.WriteLine($"PLC stand-in on 127.0.0.1:{port}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
