/*
 * Holds the same displayable properties as ScanGraphCircularVm, filled once in the constructor
 * from an 80-point generated thickness profile instead of from a service. The constructor computes
 * the values, the average and the three percentage texts directly. Every setter is private and
 * only the constructor calls them, so nothing changes afterwards.
 */
using Misc;
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    public class ScanGraphCircularVmUt : INotifyPropertyChanged
    {
        #region ctor
        public ScanGraphCircularVmUt()
        {
            #region values
            // Each value is sin(i·π/80)·3·(100·0.02) + 100 − 6 plus noise in [-0.5, 0.5). This
            // gives a half-sine arch from about 94 at i = 0 up to 100 at i = 40, where 6 + 100 − 6
            // = 100.
            double center = 100;
            double offset = 0.02;
            double k = 3;
            int nsect = 80;
            double[] values = new double[nsect];
            // Random is created without a seed, so the noise is not fixed from one run to the
            // next.
            Random rnd = new Random();
            for (int i = 0; i < nsect; i++)
            {
                values[i] = Math.Sin(i * Math.PI / nsect) * k * (center * offset) + center + (rnd.NextDouble() - 0.5) * 1 - 6;
            }
            #endregion
            // PropertyChanged has no subscribers while the constructor runs, so these assignments
            // notify no one. Readers see only the final values. Mix is assigned its default of 2,
            // so its setter raises nothing at all.
            Mix = 2;
            Time = DateTime.Now;
            Id = 312312;
            OrgBoltNo = 31;
            Values.Clear();
            foreach (var t in values)
                Values.Add(t);
            // A half sine averages about 2/π, so the mean comes out near 94 + 6·0.637 ≈ 97.8.
            Average = values.AverageNoNull();
            IsBackw = false;
            // 390 seconds is 6.5 minutes.
            RPeriod = TimeSpan.FromSeconds(390);
            // The Max, Min and Sigma2 properties are not assigned here and keep their NaN
            // defaults. The texts below use these locals instead.
            var max = values.Max(); 
            var min = values.Min(); 
            var tol = values.Sigma() * 2;
            // With a peak near 100.4 and Average 97.8, MaxText reads about "+2.7%". With a minimum
            // near 93.6, MinText reads about "-4.3%". There is no Average > 0 test here, and the
            // generated values keep Average near 98.
            MaxText = $"+{(max - Average)/Average*100:F1}%";
            MinText = $"-{(Average - min)/Average*100:F1}%";
            Sigma2Text = $"{tol/Average*100:F1}%";
        }
        #endregion

        #region [Properties]

        private ObservableCollection<double> Values { get; } = new ObservableCollection<double>();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Average = Double.NaN;
        /// <summary>
        /// Assigned from AverageNoNull over the generated values.
        /// </summary>
        public double Average
        {
            get { return _Average; }
            private set
            {
                if (_Average != value)
                {
                    _Average = value;
                    this.OnPropertyChanged(nameof(this.Average));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Sigma2 = Double.NaN;
        public double Sigma2
        {
            get { return _Sigma2; }
            private set
            {
                if (_Sigma2 != value)
                {
                    _Sigma2 = value;
                    this.OnPropertyChanged(nameof(this.Sigma2));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Max = Double.NaN;
        public double Max
        {
            get { return _Max; }
            private set
            {
                if (_Max != value)
                {
                    _Max = value;
                    this.OnPropertyChanged(nameof(this.Max));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Min = Double.NaN;
        public double Min
        {
            get { return _Min; }
            private set
            {
                if (_Min != value)
                {
                    _Min = value;
                    this.OnPropertyChanged(nameof(this.Min));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Sigma2Text;
        /// <summary>
        /// Twice the Sigma() of the generated values, as a percentage of Average.
        /// </summary>
        public string Sigma2Text
        {
            get { return _Sigma2Text; }
            private set
            {
                if (!String.Equals(_Sigma2Text, value, StringComparison.Ordinal))
                {
                    _Sigma2Text = value;
                    this.OnPropertyChanged(nameof(this.Sigma2Text));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _MaxText;
        public string MaxText
        {
            get { return _MaxText; }
            private set
            {
                if (!String.Equals(_MaxText, value, StringComparison.Ordinal))
                {
                    _MaxText = value;
                    this.OnPropertyChanged(nameof(this.MaxText));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _MinText;
        public string MinText
        {
            get { return _MinText; }
            private set
            {
                if (!String.Equals(_MinText, value, StringComparison.Ordinal))
                {
                    _MinText = value;
                    this.OnPropertyChanged(nameof(this.MinText));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _Mix = 2;
        public int Mix
        {
            get { return _Mix; }
            private set
            {
                if (_Mix != value)
                {
                    _Mix = value;
                    this.OnPropertyChanged(nameof(this.Mix));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime _Time;
        public DateTime Time
        {
            get { return _Time; }
            private set
            {
                if (!DateTime.Equals(_Time, value))
                {
                    _Time = value;
                    this.OnPropertyChanged(nameof(this.Time));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _IsBackw;
        public bool IsBackw
        {
            get { return _IsBackw; }
            private set
            {
                if (_IsBackw != value)
                {
                    _IsBackw = value;
                    this.OnPropertyChanged(nameof(this.IsBackw));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan _RPeriod;
        public TimeSpan RPeriod
        {
            get { return _RPeriod; }
            private set
            {
                if (!TimeSpan.Equals(_RPeriod, value))
                {
                    _RPeriod = value;
                    this.OnPropertyChanged(nameof(this.RPeriod));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _Id = 1231221;
        /// <summary>
        /// The constructor replaces the initial 1231221 with 312312.
        /// </summary>
        public long Id
        {
            get { return _Id; }
            private set
            {
                if (_Id != value)
                {
                    _Id = value;
                    this.OnPropertyChanged(nameof(this.Id));
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _OrgBoltNo = -100;
        /// <summary>
        /// Defaults to -100, and the constructor sets it to 31.
        /// </summary>
        public int OrgBoltNo
        {
            get { return _OrgBoltNo; }
            private set
            {
                if (_OrgBoltNo != value)
                {
                    _OrgBoltNo = value;
                    this.OnPropertyChanged(nameof(this.OrgBoltNo));
                }
            }
        }
        #endregion
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected rather than private, so a derived class can raise PropertyChanged too.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
