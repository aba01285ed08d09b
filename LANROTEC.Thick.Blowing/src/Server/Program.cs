/*
 * Entry point: builds the gauge, exposes it through OBJProxy, then hands the thread to
 * PollModule's run loop.
 */
using FObjBase;

namespace LANROTEC.Thick.Blowing.Server
{
    static class Program
    {
        /// <summary>
        /// 摆动人字架的吹膜测厚服务. 参数: 测厚仪的参数目录, 默认 Gage1
        /// </summary>
        static void Main(string[] args)
        {
            var gage = new TDGage(args.Length > 0 ? args[0] : "Gage1");
            new OBJProxy.OBJProxy(0, gage);
            PollModule.Current.Run();
        }
    }
}
