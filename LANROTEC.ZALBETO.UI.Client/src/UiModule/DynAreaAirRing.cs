/*
 * Code-behind that, once Unity has built the control, resolves two view models from the container
 * and binds one to grid_viewModel and the other to grid_error.
 */
using Unity;
using System.Windows;
using System.Windows.Controls;


namespace LANROTEC.ZALBETO.UI.Client.UiModule
{
    /// <summary>
    /// DynAreaAirRing.xaml 的交互逻辑
    /// </summary>
    public partial class DynAreaAirRing 
    {
        public DynAreaAirRing()
        {
            InitializeComponent();
        }

        DynAreaErrorVm errorVm;
        DynAreaAirRingVm airRingVm;


        /// <summary>
        /// Unity calls this after construction, so the grids created by InitializeComponent already
        /// exist when their DataContext is set.
        /// </summary>
        [InjectionMethod]
        public void Init(IUnityContainer container)
        {
            errorVm = container.Resolve<DynAreaErrorVm>();
            airRingVm = container.Resolve<DynAreaAirRingVm>();
            grid_viewModel.DataContext = airRingVm;
            grid_error.DataContext = errorVm;
        }



    }
}
