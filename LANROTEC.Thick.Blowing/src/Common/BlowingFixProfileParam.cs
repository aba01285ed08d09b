/*
 * Keeps one fixed set of blowing settings as bindable properties: name, order number, number,
 * target, tolerance, K, measure mode, film width and horizontal position. Each setter stores the
 * new value and raises PropertyChanged only when it differs from the current one, so bound views
 * refresh once per real change. Clone builds a default instance and fills it through Copy, which
 * hands the property transfer to PropertiesManager.CopyTo. The constructor is empty, so the field
 * initializers supply all starting values.
 */
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LANROTEC.Thick.Blowing.Common
{
    // 튜닝을 위해 측정모드, 목표값, 허용유량편차, K값을 제어프로파일로 사용하지 않고 고정값 사용
    public class BlowingFixProfileParam : INotifyPropertyChanged, ICopiable, ICloneable
    {
        private string pName = "pname";
        public string PName
        {
            get { return pName; }
            set
            {
                // String != compares contents, not references, and null is accepted and stored
                // like any other value.
                if (pName != value)
                {
                    pName = value;
                    OnPropertyChanged();
                }
            }
        }

        private string orderNo = "00000001";
        public string OrderNo
        {
            get { return orderNo; }
            set
            {
                if (orderNo != value)
                {
                    orderNo = value;
                    OnPropertyChanged();
                }
            }
        }

        private string number = "1";
        public string Number
        {
            get { return number; }
            set
            {
                if (number != value)
                {
                    number = value;
                    OnPropertyChanged();
                }
            }
        }

        private double target = 100.0;
        public double Target
        {
            get { return target; }
            set
            {
                // NaN never equals itself, so assigning NaN when the field already holds NaN
                // passes this check and raises PropertyChanged again.
                if (target != value)
                {
                    target = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// No range check is made, so negative or very large tolerances are stored unchanged.
        /// </summary>
        private double tolerancePercent = 0.03;
        public double TolerancePercent
        {
            get { return tolerancePercent; }
            set
            {
                if (tolerancePercent != value)
                {
                    tolerancePercent = value;
                    OnPropertyChanged();
                }
            }
        }

        private double k = 1.0;
        public double K
        {
            get { return k; }
            set
            {
                if (k != value)
                {
                    k = value;
                    OnPropertyChanged();
                }
            }
        }

        private MeasureMode mMode = MeasureMode.Edge;
        public MeasureMode MMode
        {
            get { return mMode; }
            set
            {
                if (mMode != value)
                {
                    mMode = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Width and position setters accept any int, including zero or negative values.
        /// </summary>
        private int filmWidth = 1180;
        public int FilmWidth
        {
            get { return filmWidth; }
            set
            {
                if (filmWidth != value)
                {
                    filmWidth = value;
                    OnPropertyChanged();
                }
            }
        }

        private int filmPosH = 70;
        public int FilmPosH
        {
            get { return filmPosH; }
            set
            {
                if (filmPosH != value)
                {
                    filmPosH = value;
                    OnPropertyChanged();
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public object Clone()
        {
            // The new object starts from the field defaults; any property that CopyTo does not
            // assign keeps its default.
            var param = new BlowingFixProfileParam();
            param.Copy(this);
            return param;
        }

        public void Copy(object src)
        {
            // src is the source and this instance is the destination; src's type is not checked
            // here.
            PropertiesManager.CopyTo(src, this);
        }

        public BlowingFixProfileParam()
        {
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name, e.g. "FilmWidth"; with no
            // subscribers the ?. skips the call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
