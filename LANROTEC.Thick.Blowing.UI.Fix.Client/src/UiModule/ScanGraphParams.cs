/*
 * Shared parameter store for chart modules, kept in layout/scangraph.json. It is reached through
 * the lazily created Current instance, which loads the file on first access.
 */
using System.IO;
using System.Linq;
using MultiLayout.UiModule;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    /// <summary>
    /// 扫描图 与 对比图 的参数, 共用一个文件, 以 UiModule 区分
    /// </summary>
    public class ScanGraphParams : UIModuleParams<ScanGraphItemParam>
    {
        static ScanGraphParams current;

        public ScanGraphParams()
        {
            FilePath = Path.Combine("layout", "scangraph.json");
        }

        public static ScanGraphParams Current
        {
            get
            {
                if (current == null)
                {
                    current = new ScanGraphParams();
                    current.Load();
                }
                return current;
            }
        }

        /// <summary>
        /// 扫描图的参数
        /// </summary>
        public override void MatchParam(int[] IDs)
        {
            MatchParam("scangraph", IDs);
        }

        /// <summary>
        /// 只保留模块 uiModule 中 IDs 的参数, 其它模块的不变
        /// </summary>
        public void MatchParam(string uiModule, int[] IDs)
        {
            // Removes only this module's entries whose IDs are absent: with scangraph items 1, 2,
            // 3 and IDs [1, 3], item 2 is removed. The file is rewritten only when something was
            // removed.
            int cnt = Items.RemoveAll(x => x.UiModule == uiModule && !IDs.Contains(x.ID));
            if (cnt > 0)
                Save();
        }
    }

    /// <summary>
    /// 图表的附加参数
    /// </summary>
    public class ParamDictionary
    {
    }
}
