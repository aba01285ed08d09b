/*
 * Describes a non-unique trend component for the layout host, creating each instance through the
 * Unity container and handing parameter matching to the shared TrendGraphParam2s.Current.
 */
using MultiLayout.UiModule;
using System;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public class UiModule2_TrendGraph : IUiModule2
    {
        public string Title => "测厚.纵向图";
        public ComponentType Type => ComponentType.Trend;
        public bool IsUnique => false;


        public FrameworkElement GetComponent(int id, IUnityContainer container)
        {
            // ParameterOverride binds by constructor parameter name, so TrendGraph2 needs a
            // constructor parameter called id.
            return container.Resolve<TrendGraph2>(new Unity.Resolution.ParameterOverride("id", id));
        }

        public FrameworkElement GetThumbnail()
        {
            return new Grid();
        }

        public void MatchParam(int[] IDs)
        {
            TrendGraphParam2s.Current.MatchParam(IDs);
        }
    }
}
