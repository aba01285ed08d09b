/*
 * Registers the circular scan graph with the MultiLayout module system. It supplies a title and
 * component type, allows several instances, builds each view through the Unity container and
 * passes parameter matching to the shared ScanGraphCircularParams.
 */
using System.Windows;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public class UiModule2_ScanGraphCircular : MultiLayout.UiModule.IUiModule2
    {
        #region IUiModule2 成员

        /// <summary>
        /// 模块名，在Layout编辑界面上显示为“小方块”上的文本
        /// </summary>
        public string Title
        {
            get { return "测厚.环型图"; }
        }


        public MultiLayout.UiModule.ComponentType Type
        {
            get
            {
                return MultiLayout.UiModule.ComponentType.MixOneMutually;
            }
        }

        /// <summary>
        /// 如果希望存在多个该模块实例，请返回false。
        /// </summary>
        public bool IsUnique
        {
            get { return false; }
        }

        /// <summary>
        /// 实现该接口的组件，内部请使用Unity的方式获取实现ICoilQueueService和ColContentManager服务
        /// </summary>
        public FrameworkElement GetComponent(int id, IUnityContainer container)
        {
            // The override supplies id to the ScanGraphCircular constructor parameter named "id",
            // so that name must match; other dependencies are resolved from the container.
            return container.Resolve<ScanGraphCircular>(new Unity.Resolution.ParameterOverride("id", id));
        }

        /// <summary>
        /// 小方块上的缩略图
        /// </summary>
        public FrameworkElement GetThumbnail()
        {
            // An empty Grid is returned, so the layout block shows no preview.
            return new System.Windows.Controls.Grid();
        }

        public void MatchParam(int[] IDs)
        {
            // Reading Current loads the JSON file on first use, before the IDs are matched.
            ScanGraphCircularParams.Current.MatchParam(IDs);
        }

        #endregion

    }
}
