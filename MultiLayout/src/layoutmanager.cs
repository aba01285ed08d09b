/*
 * Defines a gage user control and the settings tree it binds to: a layout holding gage tab items,
 * graph tabs and component entries, each raising PropertyChanged only on real changes. The control
 * receives its manager through Init and binds to that manager's layout object. The layout fills
 * itself from a JSON file under a relative folder with Load, repairs missing nested lists
 * afterwards, and writes itself back with Save. Both file operations swallow every exception, so
 * callers never see a failed read or write.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using LANROTEC.ControlLibrary;
using Unity;


namespace MultiLayout
{
    /// <summary>
    /// UcSingleGage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UcSingleGage : UserControl
    {
        LanrotecLayoutManager manager;
        public UcSingleGage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must run before the options button is used, because the click handler passes the stored
        /// manager on to the menu page.
        /// </summary>
        public void Init(LanrotecLayoutManager manager)
        {
            this.manager = manager;
            DataContext = manager.layout;
        }
        private void button_option_click(object sender, System.Windows.RoutedEventArgs e)
        {
            PgMenu page = new PgMenu();
            page.Init(manager);
            // Navigation goes through a static service reached via the manager type, not through
            // the instance stored in this control.
            LanrotecLayoutManager.NavigationService.Navigate(page);
        }
    }

    public class LanrotecLayout : System.ComponentModel.INotifyPropertyChanged
    {
        List<GageTabItem> _GageTabItems;
        /// <summary>
        /// Lists compare by reference here, so assigning a different list notifies, but adding or
        /// removing entries in the same list does not.
        /// </summary>
        public List<GageTabItem> GageTabItems { get => _GageTabItems; set { if (object.Equals(_GageTabItems, value)) return; _GageTabItems = value; OnPropertyChanged(nameof(GageTabItems)); } }
        /// <summary>
        /// Folder relative to the process working directory; Load and Save both combine it with the
        /// same file name.
        /// </summary>
        public const string BasePath = "layout";

        private int dynareawidth = 250;
        public int DynAreaWidth
        {
            get => dynareawidth;
            set
            {
                // Values under 100 are raised to 100. From 250, setting 40 stores 100 and
                // notifies. From 100, setting 40 passes this check, clamps to 100, and the second
                // check then skips the notification.
                if (dynareawidth == value)
                    return;
                if (value < 100)
                    value = 100;
                if (dynareawidth != value)
                {
                    dynareawidth = value;
                    OnPropertyChanged(nameof(DynAreaWidth));
                }
            }
        }
        bool _IsDynAreaVisible = true;
        public bool IsDynAreaVisible { get => _IsDynAreaVisible; set { if (_IsDynAreaVisible == value) return; _IsDynAreaVisible = value; OnPropertyChanged(nameof(IsDynAreaVisible)); } }
        bool _IsLogoHidden = false;
        public bool IsLogoHidden { get => _IsLogoHidden; set { if (_IsLogoHidden == value) return; _IsLogoHidden = value; OnPropertyChanged(nameof(IsLogoHidden)); } }
        System.Drawing.Rectangle _Rect = new System.Drawing.Rectangle(0, 0, 1024, 768);
        /// <summary>
        /// Rectangle is a value type, so == compares position and size; the default sits at 0,0
        /// with size 1024 by 768.
        /// </summary>
        public System.Drawing.Rectangle Rect { get => _Rect; set { if (_Rect == value) return; _Rect = value; OnPropertyChanged(nameof(Rect)); } }
        System.Windows.WindowState _WindowState = System.Windows.WindowState.Maximized;
        public System.Windows.WindowState WindowState { get => _WindowState; set { if (_WindowState == value) return; _WindowState = value; OnPropertyChanged(nameof(WindowState)); } }
        /// <summary>
        /// Overlays the JSON onto this existing instance instead of building a new one, so
        /// properties absent from the file keep their current values. When the file is missing, the
        /// method returns before the list repair below runs.
        /// </summary>
        public void Load()
        {
            string fn = System.IO.Path.Combine(BasePath, "graphcustom.json");
            if (!System.IO.File.Exists(fn))
                return;
            try
            {
                string str = System.IO.File.ReadAllText(fn);
                Newtonsoft.Json.JsonConvert.PopulateObject(str, this);
            }
            catch { }
            // Runs even after a swallowed read or parse error, leaving every gage item and graph
            // tab with non-null lists that later code can enumerate.
            if (GageTabItems == null)
                GageTabItems = new List<GageTabItem>();

            foreach (var gageitem in GageTabItems)
            {
                if (gageitem.Components == null)
                {
                    gageitem.Components = new List<LanrotecComponent>();
                }
                if (gageitem.DynAreaItems == null)
                {
                    gageitem.DynAreaItems = new List<int>();
                }
                if (gageitem.MenuItems == null)
                {
                    gageitem.MenuItems = new List<int>();
                }
                if (gageitem.Items == null)
                {
                    gageitem.Items = new List<GraphTabItem>();
                }
                foreach (var item in gageitem.Items)
                {
                    if (item.Graphs == null)
                    {
                        item.Graphs = new List<GraphComponent>();
                    }
                }
            }
        }
        /// <summary>
        /// Creates the folder on first use and overwrites any existing file with the whole layout
        /// as indented JSON; any exception is discarded.
        /// </summary>
        public void Save()
        {
            try
            {
                if (!System.IO.Directory.Exists(BasePath))
                    System.IO.Directory.CreateDirectory(BasePath);
                string fn = System.IO.Path.Combine(BasePath, "graphcustom.json");
                var str = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(fn, str);
            }
            catch { }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
    public class LanrotecComponent : System.ComponentModel.INotifyPropertyChanged
    {
        int _ID;
        public int ID { get => _ID; set { if (_ID == value) return; _ID = value; OnPropertyChanged(nameof(ID)); } }
        string _Module;
        /// <summary>
        /// The static string.Equals is null-safe and ordinal, so setting null over null counts as
        /// no change.
        /// </summary>
        public string Module { get => _Module; set { if (string.Equals(_Module, value)) return; _Module = value; OnPropertyChanged(nameof(Module)); } }
        string _ServiceContainerName;
        public string ServiceContainerName { get => _ServiceContainerName; set { if (string.Equals(_ServiceContainerName, value)) return; _ServiceContainerName = value; OnPropertyChanged(nameof(ServiceContainerName)); } }
        public override string ToString()
        {
            // This text appears wherever the object is turned into a string; it is null if Module
            // was never set.
            return Module;
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
    public class GraphComponent : System.ComponentModel.INotifyPropertyChanged
    {
        int _ID;
        public int ID { get => _ID; set { if (_ID == value) return; _ID = value; OnPropertyChanged(nameof(ID)); } }
        System.Drawing.Rectangle _Rect = new System.Drawing.Rectangle(0, 0, 1, 1);
        public System.Drawing.Rectangle Rect { get => _Rect; set { if (_Rect == value) return; _Rect = value; OnPropertyChanged(nameof(Rect)); } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    /// The lists start empty rather than null, but JSON can replace them with null, and Load
    /// repairs only Graphs.
    /// </summary>
    public class GraphTabItem : System.ComponentModel.INotifyPropertyChanged
    {
        List<GraphComponent> _Graphs = new List<GraphComponent>();
        public List<GraphComponent> Graphs { get => _Graphs; set { if (object.Equals(_Graphs, value)) return; _Graphs = value; OnPropertyChanged(nameof(Graphs)); } }
        /// <summary>
        /// The default grid is one column by three rows; these counts are never checked against the
        /// lengths of the row and column flag lists.
        /// </summary>
        int _ColumnCount = 1;
        public int ColumnCount { get => _ColumnCount; set { if (_ColumnCount == value) return; _ColumnCount = value; OnPropertyChanged(nameof(ColumnCount)); } }
        int _RowCount = 3;
        public int RowCount { get => _RowCount; set { if (_RowCount == value) return; _RowCount = value; OnPropertyChanged(nameof(RowCount)); } }
        List<bool> _RowDefinitions = new List<bool>();
        public List<bool> RowDefinitions { get => _RowDefinitions; set { if (object.Equals(_RowDefinitions, value)) return; _RowDefinitions = value; OnPropertyChanged(nameof(RowDefinitions)); } }
        List<bool> _ColumnDefinitions = new List<bool>();
        public List<bool> ColumnDefinitions { get => _ColumnDefinitions; set { if (object.Equals(_ColumnDefinitions, value)) return; _ColumnDefinitions = value; OnPropertyChanged(nameof(ColumnDefinitions)); } }
        string _Header = "Test";
        public string Header { get => _Header; set { if (string.Equals(_Header, value)) return; _Header = value; OnPropertyChanged(nameof(Header)); } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

    }
}
