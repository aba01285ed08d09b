/*
 * Thickness dynamic-area control. Init, run by Unity injection, takes the DynArea object from the
 * dynamic-area service and makes it the DataContext of the whole control, so its XAML bindings
 * read from that object.
 */
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Blowing.Common;
using MultiLayout;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public partial class DynAreaThick : UserControl
    {
        private DynArea dynArea;
        private IUnityContainer container;
        public DynAreaThick()
        {
            InitializeComponent();
        }

        [InjectionMethod]
        public void Init(IUnityContainer container, IDynAreaService dynAreaService)
        {
            this.container = container;
            this.dynArea = dynAreaService.DynArea;
            this.DataContext = this.dynArea;
        }

    }
}
