using LANROTEC.AppHelper;
using LANROTEC.ConfigService.Client;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.UI;

using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.LogicService;
using LANROTEC.Thick.Blowing.UI.Fix.Client.ViewModel;
using NLog;
using System;
using System.Windows;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        AppJustOne appjustone;
        Logger log = LogManager.GetCurrentClassLogger();
        public App() {
            appjustone = new AppJustOne(this);
            // Logs first and then shows the full exception text, so the log keeps a record even if
            // the dialog cannot be shown.
            AppDomain.CurrentDomain.UnhandledException += (s, e) => {
                log.Error(e.ExceptionObject as Exception, "AppDomain.CurrentDomain.UnhandledException");
                string strExceptionMessage = e.ExceptionObject.ToString();
                MessageBox.Show("程序出现异常，请把下面信息拍照发给厂家" + Environment.NewLine + strExceptionMessage, "异常，联系厂家", MessageBoxButton.OK, MessageBoxImage.Error);
            };
        }
    }
}
