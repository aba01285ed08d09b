/*
 * Starts the WPF client. The constructor hooks a process-wide crash handler before any startup
 * work runs. OnStartup then reads the two connection addresses and registers them under the names
 * "blowing" and "airring". It registers one remote client per service interface in a Unity
 * container, each tagged with one of those names, and hands the container to the layout manager.
 * The manager supplies the gage tabs, the window state and the saved window rectangle for the main
 * window.
 */
using LANROTEC.AppHelper;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.UI;

using LANROTEC.Thick.Blowing.IService;
using FObjBase;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.IService;
using LANROTEC.Thick.Base.Client;
using LANROTEC.Thick.Blowing.Client;
using LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule;
using LANROTEC.ZALBETO.Client;
using LANROTEC.ZALBETO.IService;
using MultiLayout;
using NLog;
using System;
using System.Windows;
using System.Windows.Controls;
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
            // Logs the exception and shows its full text in a blocking message box.
            // AppDomain.UnhandledException only notifies, so the process still terminates after
            // the box is closed.
            AppDomain.CurrentDomain.UnhandledException += (s, e) => {
                // ExceptionObject need not be an Exception, in which case the cast yields null;
                // the message box still shows its ToString text.
                log.Error(e.ExceptionObject as Exception, "AppDomain.CurrentDomain.UnhandledException");
                string strExceptionMessage = e.ExceptionObject.ToString();
                MessageBox.Show("程序出现异常，请把下面信息拍照发给厂家" + Environment.NewLine + strExceptionMessage, "异常，联系厂家", MessageBoxButton.OK, MessageBoxImage.Error);
            };
        }

        /// <summary>
        /// 两个服务的客户端登记在 Unity 容器, 布局管理用 007 与 003 的模块显示每个测厚仪
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var param = ClientParam.Load();
            FObjServiceClientManager.Instance.ConnAddrs.Add(new ConnAddr() { ConnName = "blowing", Addr = param.BlowingAddr });
            FObjServiceClientManager.Instance.ConnAddrs.Add(new ConnAddr() { ConnName = "airring", Addr = param.AirRingAddr });

            IUnityContainer container = new UnityContainer();
            // The same client instance is registered under both IBlowingService and
            // IBlowingFixService, so resolving either interface returns one shared object.
            var blowing = new BlowingFixServiceClient(30009, "blowing");
            container.RegisterInstance<IBlowingService>(blowing);
            container.RegisterInstance<IBlowingFixService>(blowing);
            container.RegisterInstance<IBlowingFixProfileService>(new BlowingFixProfileServiceClient(30002, "blowing"));
            container.RegisterInstance<IInitParamService>(new InitParamServiceClient(30004, "blowing"));
            container.RegisterInstance<IDynAreaService>(new DynAreaServiceClient(30005, "blowing"));
            container.RegisterInstance<ILanrotecADService>(new LanrotecADServiceClient(30006, "blowing"));
            container.RegisterInstance<IBlowingDetectService>(new BlowingDetectServiceClient(30010, "blowing"));
            container.RegisterInstance<IScanWarningService>(new ScanWarningServiceClient(30011, "blowing"));
            // Two unrelated IBulkDbService interfaces exist, so full names select the blowing one
            // here and the ZALBETO one among the airring clients below.
            container.RegisterInstance<LANROTEC.Thick.Blowing.IService.IBulkDbService>(new LANROTEC.Thick.Blowing.Client.BulkDbServiceClient(30012, "blowing"));

            container.RegisterInstance<IFeedbackHeatService>(new FeedbackHeatServiceClient(31000, "airring"));
            container.RegisterInstance<IHeatBufService>(new HeatBufServiceClient(31002, "airring"));
            container.RegisterInstance<IHeatCellService>(new HeatCellServiceClient(31003, "airring"));
            container.RegisterInstance<LANROTEC.ZALBETO.IService.IBulkDbService>(new LANROTEC.ZALBETO.Client.BulkDbServiceClient(31004, "airring"));
            var warning = new WarningServiceClient(20000, "airring");
            // Registered by name, so consumers must resolve it as "airRingWarningService"; an
            // unnamed IWarningService resolve does not return it.
            container.RegisterInstance<IWarningService>("airRingWarningService", warning);
            var warningReasonWindow = new WarningReasonWindow();
            // The reason window is initialised with the very warning client registered above, so
            // both talk to the same instance.
            warningReasonWindow.Init(warning);
            container.RegisterInstance("airRingWarningReasonWindow", warningReasonWindow);

            var manager = new LanrotecLayoutManager(container);
            // Modules for the blowing service and the ZALBETO air-ring service are registered
            // together with the layout manager.
            manager.UIModules.AddRange(new MultiLayout.UiModule.IUiModule2[]
            {
                new UiModule2_ScanGraph(), new UiModule2_ScanGraph2(), new UiModule2_ScanGraphCircular(), new UiModule2_TrendGraph(),
                new UiModule2_DynAreaBlowing(), new UiModule2_DynAreaProfile(), new UiModule2_DynAreaThick(),
                new UiModule.UiModule2_MenuProfile(), new UiModule.UiModule2_MenuSetting(),
                new LANROTEC.ZALBETO.UI.Client.UiModule.UiModule2_DynAreaAirRing(),
                new LANROTEC.ZALBETO.UI.Client.UiModule.UiModule2_GraphAirRing(),
                new LANROTEC.ZALBETO.UI.Client.UiModule.UiModule2_MenuSetting()
            });

            var gages = new TabControl();
            // One tab per configured gage, headed by its title, with content built by the layout
            // manager.
            foreach (var item in manager.layout.GageTabItems)
                gages.Items.Add(new TabItem() { Header = item.Title, Content = manager.CreateGage(item) });
            var frame = new Frame() { NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden };
            // Published statically so navigation requested elsewhere goes through this frame; the
            // navigation bar is hidden.
            LanrotecLayoutManager.NavigationService = frame.NavigationService;
            frame.Navigate(new Page() { Content = gages });
            MainWindow = new Window() { Title = "测厚仪", Content = frame, WindowState = manager.layout.WindowState };
            //记录过的位置尺寸 (WdMainConfig)
            var rect = manager.layout.Rect;
            // A rectangle equal to a fresh LanrotecLayout's default is taken as never saved, so
            // WPF's default placement is kept in that case.
            if (rect != new LanrotecLayout().Rect)
            {
                MainWindow.Left = rect.X;
                MainWindow.Top = rect.Y;
                MainWindow.Width = rect.Width;
                MainWindow.Height = rect.Height;
            }
            //报警原因窗口可能从未显示, 关闭主窗口就退出
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }
    }
}
