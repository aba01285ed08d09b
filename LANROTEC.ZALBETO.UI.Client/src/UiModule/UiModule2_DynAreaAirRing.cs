/*
 * Supplies the DynAreaAirRing view as a General, unique layout module with a fixed title.
 * GetComponent resolves the view through the given Unity container, so that container supplies its
 * dependencies, and the id is not used.
 */
using MultiLayout.UiModule;
using System;
using System.Windows;
using Unity;

namespace LANROTEC.ZALBETO.UI.Client.UiModule {
    public class UiModule2_DynAreaAirRing : IUiModule2 {
        #region IUiModule2 成员

        public String Title {
            get {
                return "风环.状态";
            }
        }

        public ComponentType Type {
            get {
                return ComponentType.General;
            }
        }

        public bool IsUnique {
            get {
                return true;
            }
        }

        public FrameworkElement GetComponent(Int32 id, IUnityContainer container) {
            return container.Resolve<DynAreaAirRing>();
        }

        public FrameworkElement GetThumbnail() {
            return new System.Windows.Controls.Grid();
        }

        /// <summary>
        /// With an empty body, any IDs passed in are ignored.
        /// </summary>
        public void MatchParam(int[] IDs) {
        }

        #endregion
    }
}
