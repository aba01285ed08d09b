/*
 * Settings-type layout module descriptor that creates a new MenuSetting control on each
 * GetComponent call and uses an empty Grid as its thumbnail.
 */
namespace LANROTEC.ZALBETO.UI.Client.UiModule
{
    using MultiLayout.UiModule;
    using System.Windows;
    using Unity;

    public class UiModule2_MenuSetting : IUiModule2
    {
        public string Title => "风环.菜单";

        public ComponentType Type => ComponentType.Setting;

        public bool IsUnique => true;

        public FrameworkElement GetComponent(int id, IUnityContainer container)
        {
            var uc = new MenuSetting();
            // Unity fills in dependencies on this existing instance rather than constructing it,
            // and id plays no part.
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
