/*
 * Page comparing two heat-and-thickness records side by side. Unity calls Init after construction
 * to pass the services to the view model. Init then binds the page and its two user controls to
 * that model. SetNumber chooses which records the two controls load, and the back button returns
 * to the previous page.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.ZALBETO.IService;
using Unity;

namespace LANROTEC.ZALBETO.UI.Client
{
    /// <summary>
    /// 加热与厚度分析: 记录1 是当前的数据, 记录2 是与它比较的之前的数据
    /// </summary>
    public partial class PgHeatAnalyse : Page
    {
        PgHeatAnalyseVm viewModel = new PgHeatAnalyseVm();

        public PgHeatAnalyse()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity calls this after construction because of the attribute, so the container must be
        /// able to resolve all six services.
        /// </summary>
        [InjectionMethod]
        public void Init(IFeedbackHeatService feedback, IHeatBufService heatBuf, IHeatCellService heatCell, LANROTEC.ZALBETO.IService.IBulkDbService bulkDbService, IBlowingService blowingService, IBlowingDetectService blowingDetectService)
        {
            viewModel.Init(feedback, heatBuf, heatCell, bulkDbService, blowingService, blowingDetectService);
            DataContext = viewModel;
            // Each user control gets its own entry from the view model's list, index 0 and index
            // 1.
            ucThickHeat0.Init(viewModel.ucThickHeatVms[0]);
            ucThickHeat1.Init(viewModel.ucThickHeatVms[1]);
        }

        /// <summary>
        /// 记录1 显示 id0, 记录2 显示 id1
        /// </summary>
        public void SetNumber(long id0, long id1)
        {
            viewModel.ucThickHeatVms[0].Number = id0;
            viewModel.ucThickHeatVms[1].Number = id1;
        }

        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
