/*
 * Layout module descriptor that creates a new AirRingGraph on each GetComponent call and uses an
 * empty Grid as its thumbnail.
 */
namespace LANROTEC.ZALBETO.UI.Client.UiModule
{
    using MultiLayout.UiModule;
    using System.Windows;
    using Unity;

    public class UiModule2_GraphAirRing : IUiModule2
    {
        public string Title => "风环.调节控制";

        public ComponentType Type => ComponentType.Unique;

        public bool IsUnique => true;

        public FrameworkElement GetComponent(int id, IUnityContainer container)
        {
            var uc = new AirRingGraph();
            // BuildUp injects dependencies into the control built above, and the id argument is
            // ignored.
            container.BuildUp(uc);
            return uc;
        }

        public FrameworkElement GetThumbnail()
        {
            return new System.Windows.Controls.Grid();
        }

        public void MatchParam(int[] IDs)
        {

        }
    }
}
