/*
 * Starts the server: it builds a TDGage from the parameter folder given as the first argument
 * (Gage1 if none), exposes it through OBJProxy, and hands control to PollModule's Run loop.
 */
using FObjBase;

namespace LANROTEC.ZALBETO.Server
{
    static class Program
    {
        /// <summary>
        /// 风环温度反馈服务. 参数: 参数目录, 默认 Gage1
        /// </summary>
        static void Main(string[] args)
        {
            var gage = new TDGage(args.Length > 0 ? args[0] : "Gage1");
            new OBJProxy.OBJProxy(0, gage);
            PollModule.Current.Run();
        }
    }
}
