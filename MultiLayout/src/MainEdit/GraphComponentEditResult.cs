/*
 * Holds a graph component's editable header, position, size and container name, raising
 * PropertyChanged only when a value actually changes so bound views refresh. Rect is computed from
 * X, Y, Width and Height rather than stored.
 */
using System;


namespace MultiLayout.MainEdit
{
    /// <summary>
    /// 可视化编辑，内部使用，结果属性
    /// </summary>
    public class GraphComponentEditResult : System.ComponentModel.INotifyPropertyChanged
    {
        private string __Header;
        private int __X;
        private int __Y;
        private int __Width;
        private int __Height;
        private string __ServiceContainerName;

        /// <summary>
        /// Ordinal comparison skips the event when the text is unchanged, including null replaced
        /// by null.
        /// </summary>
        public string Header { get => __Header; set { if (string.Equals(__Header, value, System.StringComparison.Ordinal)) return; __Header = value; NotifyOfPropertyChange(nameof(Header)); } }
        /// <summary>
        /// Each coordinate or size change also notifies Rect, because Rect is built from these
        /// fields.
        /// </summary>
        public int X { get => __X; set { if (__X == value) return; __X = value; NotifyOfPropertyChange(nameof(Rect)); NotifyOfPropertyChange(nameof(X)); } }
        public int Y { get => __Y; set { if (__Y == value) return; __Y = value; NotifyOfPropertyChange(nameof(Rect)); NotifyOfPropertyChange(nameof(Y)); } }
        public int Width { get => __Width; set { if (__Width == value) return; __Width = value; NotifyOfPropertyChange(nameof(Rect)); NotifyOfPropertyChange(nameof(Width)); } }
        public int Height { get => __Height; set { if (__Height == value) return; __Height = value; NotifyOfPropertyChange(nameof(Rect)); NotifyOfPropertyChange(nameof(Height)); } }
        public string ServiceContainerName { get => __ServiceContainerName; set { if (string.Equals(__ServiceContainerName, value, System.StringComparison.Ordinal)) return; __ServiceContainerName = value; NotifyOfPropertyChange(nameof(ServiceContainerName)); } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Moving (0,0,10,10) to (5,0,10,10) changes only X, so Rect is notified twice: once
        /// through X and once here.
        /// </summary>
        public System.Drawing.Rectangle Rect { get { return new System.Drawing.Rectangle(X, Y, Width, Height); } set { if (Rect == value) return; X = value.X; Y = value.Y; Width = value.Width; Height = value.Height; NotifyOfPropertyChange(nameof(Rect)); } }

        protected void NotifyOfPropertyChange(string propertyName)
        {
            // With no handler attached, nothing is raised.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
