/*
 * Describes one scan graph item: which UI module draws it, its vertical range percentage, the Mix
 * level, a target Number, and the IsPercent and IsAutoTarget flags. Each setter returns early when
 * the value is unchanged and otherwise calls the inherited OnPropertyChanged, so only real changes
 * are reported. Mix is the only property that rewrites its input before storing it.
 */
using MultiLayout.UiModule;
using System.Diagnostics;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public class ScanGraphItemParam : UIModuleParam
    {
        /// <summary>
        /// UI类型名称：ScanGraph、ScanGraphCircular
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _UiModule = "scangraph";
        /// <summary>
        /// UI类型名称：ScanGraph、ScanGraphCircular
        /// </summary>
        public string UiModule
        {
            get { return _UiModule; }
            set
            {
                // string.Equals compares ordinally and case-sensitively, so with the default
                // "scangraph", assigning "ScanGraph" counts as a change and is stored and
                // reported.
                if (string.Equals(_UiModule, value)) return;
                _UiModule = value;
                this.OnPropertyChanged(nameof(UiModule));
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


        /// <summary>
        /// 模糊度
        /// </summary>
        private int _mix = 2;

        /// <summary>
        /// 模糊度
        /// </summary>
        public int Mix
        {
            get
            {
                return _mix;
            }
            set
            {
                // This early exit sees the raw value before clamping; values that clamp to the
                // current one are caught by the second check below.
                if (_mix == value) return;
                // Values below 1 become 1. With _mix at 2, setting 0 stores 1 and notifies; with
                // _mix already at 1, setting -5 clamps to 1 and the check below skips the
                // notification.
                if (value < 1)
                    value = 1;
                if (_mix != value)
                {
                    _mix = value;
                    this.OnPropertyChanged(nameof(Mix));
                }
            }
        }

        /// <summary>
        /// 目标值
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _Number = 0;
        /// <summary>
        /// 目标值
        /// </summary>
        public long Number
        {
            get
            {
                return _Number;
            }
            set
            {
                // Number is a long here, unlike the int Number of ScanGraphCircularParam, and it
                // has no range check.
                if (_Number == value) return;
                _Number = value;
                this.OnPropertyChanged("Number");
            }
        }

        /// <summary>
        /// 界面操作目标值
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _IsPercent = true;
        /// <summary>
        /// 界面操作目标值
        /// </summary>
        public bool IsPercent
        {
            get
            {
                return _IsPercent;
            }
            set
            {
                if (_IsPercent == value) return;
                _IsPercent = value;
                this.OnPropertyChanged(nameof(IsPercent));
            }
        }

        /// <summary>
        /// 自动目标值
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _IsAutoTarget = true;
        /// <summary>
        /// 自动目标值
        /// </summary>
        public bool IsAutoTarget
        {
            get
            {
                return _IsAutoTarget;
            }
            set
            {
                if (_IsAutoTarget == value) return;
                _IsAutoTarget = value;
                this.OnPropertyChanged(nameof(IsAutoTarget));
            }
        }
    }
}
