/*
 * Keeps one shared, lazily loaded collection of ScanGraphCircularParam entries backed by a JSON
 * file. The first read of Current creates the collection and calls Load, and later reads return
 * that same instance.
 */
using MultiLayout.UiModule;
using System.IO;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public class ScanGraphCircularParams : UIModuleParams<ScanGraphCircularParam>
    {
        static ScanGraphCircularParams()
        {
            m_Current = null;
        }


        public ScanGraphCircularParams()
        {
            // This is a relative path, so the file is looked up in a layout folder under the
            // process's current directory.
            this.FilePath = Path.Combine("layout", "scangraphcircular.json");
        }

        static ScanGraphCircularParams m_Current;
        public static ScanGraphCircularParams Current
        {
            get
            {
                if (m_Current == null)
                {
                    m_Current = new ScanGraphCircularParams();
                    m_Current.Load();
                }
                return m_Current;
            }
        }
    }
}
