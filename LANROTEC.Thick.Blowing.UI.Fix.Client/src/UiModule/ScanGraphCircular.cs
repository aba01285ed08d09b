/*
 * User control that hosts the ring chart. Init finds the saved parameters for its ID, creating and
 * saving a default entry when none exists. It then builds the view model from the services, the
 * product parameters and the polarChart control, and makes that model the DataContext.
 */
using System.Windows.Controls;
using LANROTEC.Thick.Blowing.IService;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    /// <summary>
    /// 环形图
    /// </summary>
    public partial class ScanGraphCircular : UserControl
    {
        public ScanGraphCircular()
        {
            InitializeComponent();
        }

        [InjectionMethod]
        public void Init(int id, IBulkDbService bulkDbService, IBlowingService blowingService, IBlowingFixProfileService blowingProfileService)
        {
            var graphparam = ScanGraphCircularParams.Current.Items.Find(p => p.ID == id);
            if (graphparam == null)
            {
                graphparam = new ScanGraphCircularParam() { ID = id };
                ScanGraphCircularParams.Current.Items.Add(graphparam);
                ScanGraphCircularParams.Current.Save();
            }
            var viewModel = new ScanGraphCircularVm();
            viewModel.Init(graphparam, bulkDbService, blowingService, blowingProfileService.Param, polarChart);
            DataContext = viewModel;
        }
    }
}
