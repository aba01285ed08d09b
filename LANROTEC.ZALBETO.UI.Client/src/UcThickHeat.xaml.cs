/*
 * Hosts the thick-heat user control, whose bindings resolve only after a view model is passed in.
 */
using LANROTEC.ZALBETO.Common;
using LANROTEC.Thick.Blowing.IService;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace LANROTEC.ZALBETO.UI.Client
{
    /// <summary>
    /// UcThickHeat.xaml 的交互逻辑
    /// </summary>
    public partial class UcThickHeat : UserControl
    {
        public UcThickHeat()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings see the view model only once this sets it as DataContext, so call it after
        /// construction.
        /// </summary>
        public void Init(UcThickHeatVm viewModel)
        {
            this.DataContext = viewModel;
        }

    }
}
