/*
 * Stores a column count and a row count, both starting at 1, and raises PropertyChanged only when
 * a setter gets a different value, so bound views refresh just on real changes.
 */
using System.ComponentModel;

namespace MultiLayout.MainEdit
{
    public class GraphTabItem_RC : INotifyPropertyChanged
    {
        private int _colcnt = 1;
        private int _rowcnt = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        public int ColCnt
        {
            get { return _colcnt; }
            set
            {
                // Equal values return with no event; there is no range check, so zero or negative
                // counts are kept as given.
                if (_colcnt != value)
                {
                    _colcnt = value;
                    OnPropertyChanged(nameof(ColCnt));
                }
            }
        }

        public int RowCnt
        {
            get { return _rowcnt; }
            set
            {
                if (_rowcnt != value)
                {
                    _rowcnt = value;
                    OnPropertyChanged(nameof(RowCnt));
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
