/*
 * Layout data for one gauge tab. MenuItems and DynAreaItems hold component IDs that are looked up
 * in Components; Items lists the graph tabs. Title raises PropertyChanged only when its value
 * actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace MultiLayout
{
    /// <summary>
    /// 一个测厚仪页面: 它的元器件, 菜单栏, 状态栏 与 图表页
    /// </summary>
    public class GageTabItem : INotifyPropertyChanged
    {
        string _Title = "测厚仪";
        public string Title { get => _Title; set { if (string.Equals(_Title, value)) return; _Title = value; OnPropertyChanged(nameof(Title)); } }
        /// <summary>
        /// 新元器件的默认服务
        /// </summary>
        public string ServiceContainerName { get; set; }
        public List<LanrotecComponent> Components { get; set; } = new List<LanrotecComponent>();
        public List<int> DynAreaItems { get; set; } = new List<int>();
        public List<int> MenuItems { get; set; } = new List<int>();
        public List<GraphTabItem> Items { get; set; } = new List<GraphTabItem>();

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
