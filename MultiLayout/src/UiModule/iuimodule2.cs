/*
 * UI module contract: a title, a component type, a uniqueness flag, a component built from an id
 * and a container, a thumbnail, and a method taking IDs.
 */
using System.Windows;
using Unity;

namespace MultiLayout.UiModule
{
    public interface IUiModule2
    {
        string Title { get; }
        ComponentType Type { get; }
        bool IsUnique { get; }
        FrameworkElement GetComponent(int id, IUnityContainer unityContainer);
        FrameworkElement GetThumbnail();
        void MatchParam(int[] IDs);
    }
}
