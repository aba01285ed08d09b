/*
 * Holds three editable settings for the circular scan graph: Mix, Number and YRangePercent, with
 * defaults of 1, 0 and 3.0. Each setter stores a new value and calls the inherited
 * OnPropertyChanged only when it differs from the current one, so assigning the same value raises
 * no notification.
 */
using MultiLayout.UiModule;
using System.Diagnostics;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public class ScanGraphCircularParam : UIModuleParam
    {
        /// <summary>
        /// 模糊度
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _Mix = 1;
        /// <summary>
        /// 模糊度
        /// </summary>
        public int Mix
        {
            get { return _Mix; }
            set
            {
                // Unlike Mix in ScanGraphItemParam, no lower bound is applied here, so zero or
                // negative values are stored as given.
                if (_Mix == value) return;
                _Mix = value;
                // The name is passed as a literal, so it must be edited by hand if the property is
                // renamed; YRangePercent uses nameof instead.
                this.OnPropertyChanged("Mix");
            }
        }

        /// <summary>
        /// 距标准值的差异大小
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _Number = 0;
        /// <summary>
        /// 距标准值的差异大小
        /// </summary>
        public int Number
        {
            get { return _Number; }
            set
            {
                if (_Number == value) return;
                _Number = value;
                this.OnPropertyChanged("Number");
            }
        }

        /// <summary>
        /// 纵坐标差异度百分比
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _YRangePercent = 3.0D;
        /// <summary>
        /// 纵坐标差异度百分比
        /// </summary>
        public double YRangePercent
        {
            get
            {
                return _YRangePercent;
            }
            set
            {
                if (_YRangePercent == value) return;
                _YRangePercent = value;
                this.OnPropertyChanged(nameof(YRangePercent));
            }
        }
    }
}
