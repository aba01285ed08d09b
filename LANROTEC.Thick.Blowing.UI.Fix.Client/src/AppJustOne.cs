/*
 * Single-instance guard using a named mutex derived from the application type. When the mutex
 * already exists, this process shuts down as soon as startup begins.
 */
using System.Threading;
using System.Windows;

namespace LANROTEC.AppHelper
{
    /// <summary>
    /// 程序只运行一个: 已经有一个在运行时, 这个启动后马上退出
    /// </summary>
    public class AppJustOne
    {
        Mutex mutex;

        public AppJustOne(Application app)
        {
            mutex = new Mutex(true, "LANROTEC." + app.GetType().FullName, out bool createdNew);
            if (!createdNew)
                app.Startup += (s, e) => app.Shutdown();
        }
    }
}
