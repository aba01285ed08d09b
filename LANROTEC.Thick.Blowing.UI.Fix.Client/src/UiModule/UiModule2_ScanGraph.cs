/*
 * Supplies a scan-graph component to a layout host. It reports its title and type, allows several
 * instances, builds each view through the Unity container keyed by an id, and passes ID matching
 * to the shared scan-graph parameters. It also defines trend-graph item settings that notify only
 * on real changes, and a lazily loaded collection of them kept in layout/trendgraph2.json.
 */
using MultiLayout.UiModule;
using System;
using System.Windows.Controls;
using Unity;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public class UiModule2_ScanGraph : IUiModule2
    {
        public string Title { get { return "测厚.扫描图"; } }

        public ComponentType Type { get => ComponentType.ScanGraph; }

        public bool IsUnique { get => false; }

        public System.Windows.FrameworkElement GetComponent(int id,IUnityContainer container)
        {
            // The override fills the constructor parameter named "id", so each resolved view gets
            // the id of its own layout slot.
            return container.Resolve<ScanGraph>(new Unity.Resolution.ParameterOverride("id", id));
        }

        public System.Windows.FrameworkElement GetThumbnail()
        {
            // An empty Grid stands in as the thumbnail.
            return new Grid();
        }

        public void MatchParam(int[] IDs)
        {
            ScanGraphParams.Current.MatchParam(IDs);
        }
    }

    public class TrendGraphItemParam2 : UIModuleParam
    {
        private int interval = 1;
        public int Interval
        {
            get { return interval; }
            set
            {
                // An equal value returns early, so reassigning the same interval raises no change
                // notification.
                if (interval == value) return;
                interval = value;
                OnPropertyChanged();
            }
        }

        private double yrangePercent = 3;
        public double YRangePercent
        {
            get { return yrangePercent; }
            set
            {
                if (yrangePercent == value) return;
                yrangePercent = value;
                OnPropertyChanged();
            }
        }

        private int mix = 1;
        public int Mix
        {
            get { return mix; }
            set
            {
                if (mix == value) return;
                mix = value;
                OnPropertyChanged();

            }
        }
    }

    public class TrendGraphParam2s : UIModuleParams<TrendGraphItemParam2>
    {
        private static TrendGraphParam2s current;
        public TrendGraphParam2s()
        {
            // The path is relative, so it resolves against the process's working directory.
            var file = System.IO.Path.Combine("layout", "trendgraph2.json");
            FilePath = file;
        }

        public static TrendGraphParam2s Current
        {
            get
            {
                // The first access creates and loads the instance, and later calls reuse it.
                if (current == null)
                {
                    current = new TrendGraphParam2s();
                    current.Load();
                }
                return current;
            }
        }
    }
}
