/*
 * Registers five tiles with the MultiLayout layout host: three status-bar areas (DynArea) and two
 * menus. Each class answers the host with fixed values: a title, its component type, and IsUnique
 * set to true. When the host needs the tile, GetComponent resolves the view type from the Unity
 * container passed in. The id argument is not used, so the container's registration decides
 * whether placements share one instance. GetThumbnail returns an empty Grid and MatchParam does
 * nothing, so none of these tiles keeps per-instance parameters.
 */
using MultiLayout.UiModule;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    /// <summary>
    /// 状态栏: 人字架
    /// </summary>
    public class UiModule2_DynAreaBlowing : IUiModule2
    {
        public string Title => "测厚.人字架";
        public ComponentType Type => ComponentType.DynArea;
        public bool IsUnique => true;
        /// <summary>
        /// Every placement of this tile gets whatever the container returns for DynAreaBlowing,
        /// whatever id is passed.
        /// </summary>
        public FrameworkElement GetComponent(int id, IUnityContainer container) { return container.Resolve<DynAreaBlowing>(); }
        public FrameworkElement GetThumbnail() { return new Grid(); }
        public void MatchParam(int[] IDs) { }
    }

    /// <summary>
    /// 状态栏: 产品
    /// </summary>
    public class UiModule2_DynAreaProfile : IUiModule2
    {
        public string Title => "测厚.产品";
        public ComponentType Type => ComponentType.DynArea;
        public bool IsUnique => true;
        public FrameworkElement GetComponent(int id, IUnityContainer container) { return container.Resolve<DynAreaProfile>(); }
        public FrameworkElement GetThumbnail() { return new Grid(); }
        public void MatchParam(int[] IDs) { }
    }

    /// <summary>
    /// 状态栏: 测厚仪
    /// </summary>
    public class UiModule2_DynAreaThick : IUiModule2
    {
        public string Title => "测厚.状态";
        public ComponentType Type => ComponentType.DynArea;
        public bool IsUnique => true;
        public FrameworkElement GetComponent(int id, IUnityContainer container) { return container.Resolve<DynAreaThick>(); }
        public FrameworkElement GetThumbnail() { return new Grid(); }
        public void MatchParam(int[] IDs) { }
    }

    /// <summary>
    /// 菜单: 产品
    /// </summary>
    public class UiModule2_MenuProfile : IUiModule2
    {
        public string Title => "测厚.产品菜单";
        public ComponentType Type => ComponentType.Menu;
        public bool IsUnique => true;
        /// <summary>
        /// Resolving through the container, rather than constructing the view, lets Unity inject
        /// the menu's own dependencies.
        /// </summary>
        public FrameworkElement GetComponent(int id, IUnityContainer container) { return container.Resolve<MenuProfile>(); }
        public FrameworkElement GetThumbnail() { return new Grid(); }
        public void MatchParam(int[] IDs) { }
    }

    /// <summary>
    /// 菜单: 设置
    /// </summary>
    public class UiModule2_MenuSetting : IUiModule2
    {
        public string Title => "测厚.设置菜单";
        public ComponentType Type => ComponentType.Menu;
        public bool IsUnique => true;
        public FrameworkElement GetComponent(int id, IUnityContainer container) { return container.Resolve<MenuSetting>(); }
        public FrameworkElement GetThumbnail() { return new Grid(); }
        public void MatchParam(int[] IDs) { }
    }
}
