/*
 * Builds a view model that feeds LiveCharts plots with synthetic time series. On construction it
 * generates thirty minutes of one-second samples: a sinusoidal velocity, a thickness profile
 * replayed from a fixed integer table, and a film-length curve integrated from the velocity. It
 * then thins each series to 100 chart points. TimeValue is the shared point type, and MapperTv
 * plots its Time as ticks on X, which DateTimeFormatter turns back into a clock time. Period
 * boundaries found during generation become LimitValues and split the table into per-period frames
 * that fill FrameSeries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client {
    /// <summary>
    /// A time-stamped sample used as a chart point; the same instances sit both in the generation
    /// lists and in the chart collections, so changing one changes what both show.
    /// </summary>
    public class TimeValue : System.ComponentModel.INotifyPropertyChanged
    {
        private DateTime UnfixedData_time;

        private double UnfixedData_value;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public DateTime Time
        {
            get => UnfixedData_time;
            set
            {
                // DateTime equality compares ticks only, so assigning a time that differs only in
                // Kind counts as unchanged and raises nothing.
                if (DateTime.Equals(UnfixedData_time, value)) return;
                UnfixedData_time = value;
                OnPropertyChanged(nameof(Time));
            }
        }

        public double Value
        {
            get => UnfixedData_value;
            set
            {
                // Plain equality means assigning NaN always raises a change, since NaN never
                // equals itself.
                if (UnfixedData_value == value) return;
                UnfixedData_value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional invoke lets values be set before any view has subscribed, as
            // happens while the owning view model builds its data.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Each bindable property stores into its UnfixedData_ field and notifies by name only on a
    /// real change; the chart collections are getter-only, created once and then only filled, so
    /// bindings to them stay attached to the same instances.
    /// </summary>
    public class PgBlowingExtVmUt : System.ComponentModel.INotifyPropertyChanged {
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #region api 属性


        
        /// <summary>
        /// A plain List does not notify when items are added, so after filling it the generator
        /// raises PropertyChanged for the whole property by name.
        /// </summary>
        public List<TimeValue> LimitValues { get; }
        public ChartValues<TimeValue> VelocityValues { get; }
        public ChartValues<TimeValue> ThicknessValues { get; }
        public ChartValues<TimeValue> FilmLength3DValues { get; }
        /// <summary>
        /// CurrFilmLength3D receives a noisy copy of the second period's film length and
        /// NewFilmLength3D the clean values; both hold bare doubles, so a chart plots them by
        /// position, not by time.
        /// </summary>
        public ChartValues<double> CurrFilmLength3D { get; }
        public ChartValues<double> NewFilmLength3D { get; }

        /// <summary>
        /// Holds one line series per period frame, each built from a perturbed copy of the
        /// thickness table.
        /// </summary>
        public SeriesCollection FrameSeries { get; }
        
        /// <summary>
        /// 3D 视图
        /// </summary>
        public bool Is3D
        {
            get => UnfixedData_Is3D;
            set
            {
                if (UnfixedData_Is3D == value) return;
                UnfixedData_Is3D = value;
                OnPropertyChanged(nameof(Is3D));
            }
        }

        public double FilmLength
        {
            get => UnfixedData_FilmLength;
            set
            {
                if (UnfixedData_FilmLength == value) return;
                UnfixedData_FilmLength = value;
                OnPropertyChanged(nameof(FilmLength));
            }
        }

        public int GetDataMinute
        {
            get => UnfixedData_GetDataMinute;
            set
            {
                if (UnfixedData_GetDataMinute == value) return;
                UnfixedData_GetDataMinute = value;
                OnPropertyChanged(nameof(GetDataMinute));
            }
        }

        /// <summary>
        /// 厚度范围
        /// </summary>
        public int FLRange
        {
            get => UnfixedData_FLRange;
            set
            {
                if (UnfixedData_FLRange == value) return;
                UnfixedData_FLRange = value;
                OnPropertyChanged(nameof(FLRange));
            }
        }

        /// <summary>
        /// 速度滤值
        /// </summary>
        public int VelocityFilter
        {
            get => UnfixedData_VelocityFilter;
            set
            {
                if (UnfixedData_VelocityFilter == value) return;
                UnfixedData_VelocityFilter = value;
                OnPropertyChanged(nameof(VelocityFilter));
            }
        }

        /// <summary>
        /// 速度-1
        /// </summary>
        public double Velocity1
        {
            get => UnfixedData_Velocity1;
            set
            {
                if (UnfixedData_Velocity1 == value) return;
                UnfixedData_Velocity1 = value;
                OnPropertyChanged(nameof(Velocity1));
            }
        }

        /// <summary>
        /// VAvg
        /// </summary>
        public double VAvg
        {
            // The statistics have private setters, so only this class can change them, while views
            // still hear about each change.
            get => UnfixedData_VAvg;
            private set
            {
                if (UnfixedData_VAvg == value) return;
                UnfixedData_VAvg = value;
                OnPropertyChanged(nameof(VAvg));
            }
        }
        /// <summary>
        /// VMax
        /// </summary>
        public double VMax
        {
            get => UnfixedData_VMax;
            private set
            {
                if (UnfixedData_VMax == value) return;
                UnfixedData_VMax = value;
                OnPropertyChanged(nameof(VMax));
            }
        }
        /// <summary>
        /// VMin
        /// </summary>
        public double VMin
        {
            get => UnfixedData_VMin;
            private set
            {
                if (UnfixedData_VMin == value) return;
                UnfixedData_VMin = value;
                OnPropertyChanged(nameof(VMin));
            }
        }

        /// <summary>
        /// FAvg
        /// </summary>
        public double FAvg
        {
            get => UnfixedData_FAvg;
            private set
            {
                if (UnfixedData_FAvg == value) return;
                UnfixedData_FAvg = value;
                OnPropertyChanged(nameof(FAvg));
            }
        }
        /// <summary>
        /// FMax
        /// </summary>
        public double FMax
        {
            get => UnfixedData_FMax;
            private set
            {
                if (UnfixedData_FMax == value) return;
                UnfixedData_FMax = value;
                OnPropertyChanged(nameof(FMax));
            }
        }
        /// <summary>
        /// FMin
        /// </summary>
        public double FMin
        {
            get => UnfixedData_FMin;
            private set
            {
                if (UnfixedData_FMin == value) return;
                UnfixedData_FMin = value;
                OnPropertyChanged(nameof(FMin));
            }
        }

        public Func<double, string> YFormatter
        {
            get => UnfixedData_YFormatter;
            set
            {
                // Delegate equality compares target and method, so assigning a separately written
                // lambda with the same body still counts as a change.
                if (Equals(UnfixedData_YFormatter, value)) return;
                UnfixedData_YFormatter = value;
                OnPropertyChanged(nameof(YFormatter));
            }
        }
        public Func<double, string> DateTimeFormatter
        {
            get => UnfixedData_DateTimeFormatter;
            set
            {
                if (Equals(UnfixedData_DateTimeFormatter, value)) return;
                UnfixedData_DateTimeFormatter = value;
                OnPropertyChanged(nameof(DateTimeFormatter));
            }
        }
        public Func<double, string> BoltNoFormatter
        {
            get => UnfixedData_BoltNoFormatter;
            set
            {
                if (Equals(UnfixedData_BoltNoFormatter, value)) return;
                UnfixedData_BoltNoFormatter = value;
                OnPropertyChanged(nameof(BoltNoFormatter));
            }
        }
        public CartesianMapper<TimeValue> MapperTv
        {
            get => UnfixedData_MapperTv;
            set
            {
                if (Equals(UnfixedData_MapperTv, value)) return;
                UnfixedData_MapperTv = value;
                OnPropertyChanged(nameof(MapperTv));
            }
        }

        /// <summary>
        /// Commands are exposed for binding with private setters, so only this class can replace
        /// them, and each replacement notifies the view.
        /// </summary>
        public RelayCommand GetDataCmd
        {
            get => UnfixedData_GetDataCmd;
            private set
            {
                if (Equals(UnfixedData_GetDataCmd, value)) return;
                UnfixedData_GetDataCmd = value;
                OnPropertyChanged(nameof(GetDataCmd));
            }
        }

        public RelayCommand UpdateVCmd
        {
            get => UnfixedData_UpdateVCmd;
            private set
            {
                if (Equals(UnfixedData_UpdateVCmd, value)) return;
                UnfixedData_UpdateVCmd = value;
                OnPropertyChanged(nameof(UpdateVCmd));
            }
        }
        public RelayCommand UpdateFilmLength3DCmd
        {
            get => UnfixedData_UpdateFilmLength3DCmd;
            private set
            {
                if (Equals(UnfixedData_UpdateFilmLength3DCmd, value)) return;
                UnfixedData_UpdateFilmLength3DCmd = value;
                OnPropertyChanged(nameof(UpdateFilmLength3DCmd));
            }
        }
        public RelayCommand ApplyFilmLength3DCmd
        {
            get => UnfixedData_ApplyFilmLength3DCmd;
            private set
            {
                if (Equals(UnfixedData_ApplyFilmLength3DCmd, value)) return;
                UnfixedData_ApplyFilmLength3DCmd = value;
                OnPropertyChanged(nameof(ApplyFilmLength3DCmd));
            }
        }
        public RelayCommand UpdateFramesCmd
        {
            get => UnfixedData_UpdateFramesCmd;
            private set
            {
                if (Equals(UnfixedData_UpdateFramesCmd, value)) return;
                UnfixedData_UpdateFramesCmd = value;
                OnPropertyChanged(nameof(UpdateFramesCmd));
            }
        }
        public RelayCommand CalCmd
        {
            get => UnfixedData_CalCmd;
            private set
            {
                if (Equals(UnfixedData_CalCmd, value)) return;
                UnfixedData_CalCmd = value;
                OnPropertyChanged(nameof(CalCmd));
            }
        }
        public RelayCommand ApplyFilmLengthCmd
        {
            get => UnfixedData_ApplyFilmLengthCmd;
            private set
            {
                if (Equals(UnfixedData_ApplyFilmLengthCmd, value)) return;
                UnfixedData_ApplyFilmLengthCmd = value;
                OnPropertyChanged(nameof(ApplyFilmLengthCmd));
            }
        }
        /// <summary>
        /// 保存原始数据
        /// </summary>
        public RelayCommand SaveCmd
        {
            get => UnfixedData_SaveCmd;
            private set
            {
                if (Equals(UnfixedData_SaveCmd, value)) return;
                UnfixedData_SaveCmd = value;
                OnPropertyChanged(nameof(SaveCmd));
            }
        }
        /// <summary>
        /// 载入原始数据
        /// </summary>
        public RelayCommand LoadCmd
        {
            get => UnfixedData_LoadCmd;
            private set
            {
                if (Equals(UnfixedData_LoadCmd, value)) return;
                UnfixedData_LoadCmd = value;
                OnPropertyChanged(nameof(LoadCmd));
            }
        }

        public CalFilmLenUt Cfl
        {
            get => UnfixedData_Cfl;
            set
            {
                // Equals(object, object) decides sameness here, so assigning the same instance, or
                // one the type considers equal, does nothing.
                if (Equals(UnfixedData_Cfl, value)) return;
                UnfixedData_Cfl = value;
                OnPropertyChanged(nameof(Cfl));
            }
        }



        #endregion

        #region UnfixedData

        private bool UnfixedData_Is3D;

        private double UnfixedData_FilmLength;

        //采集数据列表
        private int UnfixedData_GetDataMinute;

        //厚度范围
        private int UnfixedData_FLRange;

        //速度滤波
        private int UnfixedData_VelocityFilter;

        //速度-1
        private double UnfixedData_Velocity1;

        //速度均值
        private double UnfixedData_VAvg;

        //速度最大值
        private double UnfixedData_VMax;

        //速度最小值
        private double UnfixedData_VMin;

        //膜长均值
        private double UnfixedData_FAvg;

        //膜长最大值
        private double UnfixedData_FMax;

        //膜长最小值
        private double UnfixedData_FMin;

        /// <summary>
        /// Y labels get one decimal, so 20.04 shows as 20.0.
        /// </summary>
        private Func<double, string> UnfixedData_YFormatter = value => value.ToString("F1");
        /// <summary>
        /// Reads the axis value back as DateTime ticks, matching MapperTv's X mapping, and shows
        /// only the clock time; the long cast drops any fraction of a tick.
        /// </summary>
        private Func<double, string> UnfixedData_DateTimeFormatter = value => new DateTime((long)value).ToString("HH:mm:ss");
        /// <summary>
        /// Adds one to the axis value, so position 0 is labelled 1.
        /// </summary>
        private Func<double, string> UnfixedData_BoltNoFormatter = value => (value + 1).ToString();
        /// <summary>
        /// Ticks for present-day times exceed 2^53, so the double X loses a few tens of ticks,
        /// which is microseconds and far below the one-second sample spacing.
        /// </summary>
        private CartesianMapper<TimeValue> UnfixedData_MapperTv = Mappers.Xy<TimeValue>()
            .X(value => (double)value.Time.Ticks)   //use X to configure the X values, in this case we use the DateTime Ticks               
            .Y(value => (double)value.Value);        //use the Y value

        private RelayCommand UnfixedData_GetDataCmd;
        private RelayCommand UnfixedData_UpdateVCmd;
        private RelayCommand UnfixedData_UpdateFilmLength3DCmd;
        private RelayCommand UnfixedData_ApplyFilmLength3DCmd;
        private RelayCommand UnfixedData_UpdateFramesCmd;
        private RelayCommand UnfixedData_CalCmd;
        private RelayCommand UnfixedData_ApplyFilmLengthCmd;
        private RelayCommand UnfixedData_SaveCmd;
        private RelayCommand UnfixedData_LoadCmd;

        private CalFilmLenUt UnfixedData_Cfl;

        #endregion

        /// <summary>
        /// The collections must exist before init_virtualdata runs because it adds straight into
        /// them; getter-only properties can only be assigned here.
        /// </summary>
        public PgBlowingExtVmUt()
        {
            VelocityValues = new ChartValues<TimeValue>();
            ThicknessValues = new ChartValues<TimeValue>();
            FilmLength3DValues = new ChartValues<TimeValue>();
            CurrFilmLength3D = new ChartValues<double>();
            NewFilmLength3D = new ChartValues<double>();
            LimitValues = new List<TimeValue>();
            FrameSeries = new SeriesCollection();
            Init1();
            init_virtualdata();
        }

        private void Init1()
        {
           
        }

        /// <summary>
        /// Generates the data in stages: per-second velocity, thickness and period boundaries; film
        /// length from velocity; the second period's film length plus a noisy copy; per-period
        /// perturbed table frames; and finally the bound collections.
        /// </summary>
        private void init_virtualdata()
        {
            var bns = new[]{
                3518,
                3484,
                3634,
                3620,
                3579,
                3625,
                3635,
                3638,
                3635,
                3606,
                3611,
                3603,
                3590,
                3631,
                3646,
                3647,
                3710,
                3705,
                3607,
                3720,
                3680,
                3637,
                3659,
                3703,
                3860,
                3720,
                3615,
                3810,
                3772,
                3666,
                3614,
                3627,
                3618,
                3502,
                3575,
                3583,
                3615,
                3680,
                3730,
                3840,
                3927,
                3946,
                3923,
                3841,
                3797,
                3865,
                3810,
                3711,
                3754,
                3705,
                3723,
                3699,
                3723,
                3801,
                3786,
                3798,
                3907,
                3945,
                3828,
                3860,
                3846,
                3903,
                3871,
                3844,
                3759,
                3816,
                3886,
                3815,
                3789,
                3876,
                3942,
                3854,
                3842,
                3921,
                3846,
                3835,
                3886,
                3881,
                3820,
                3787,
                3730,
                3617,
                3650,
                3610,
                3536,
                3545,
                3564,
                3584,
                3580,
                3572,
                3571,
                3579,
                3620,
                3634,
                3484,
                3518
            }; 
            
            double avgWidth=0.314;
            // avgVel and th set the velocity's mean of 20 and amplitude of 2; periodWidth is the
            // 6.1-minute period that drives the thickness replay and the boundaries.
            double avgVel = 20;
            TimeSpan periodWidth = TimeSpan.FromMinutes(6.1);
            double th = 2;
            var runningTime = TimeSpan.FromMinutes(30);
            // Samples are stamped from the current clock, so each construction produces different
            // times.
            var nowTime = DateTime.Now;
            var endTime = nowTime + runningTime;
            
            List<TimeValue> vlst = new List<TimeValue>();
            List<TimeValue> tlst = new List<TimeValue>();
            List<TimeValue> limitLst = new List<TimeValue>();
            
            
            
            
            
            
            // One sample per second over 30 minutes gives 1800 points in each of vlst and tlst.
            for (TimeSpan ts = TimeSpan.Zero; ts < runningTime; ts += TimeSpan.FromSeconds(1))
            {
                var ctime = nowTime + ts;
                var cms = ts.TotalMinutes;
                // The sine's period is half of periodWidth, 3.05 minutes, so velocity swings
                // between 18 and 22 twice per thickness period; at cms = 0.7625, a quarter cycle,
                // it peaks at 22.
                var cv = avgVel + Math.Sin(Math.PI * 2 * cms / (periodWidth.TotalMinutes / 2))*th;
                vlst.Add(new TimeValue { Time = ctime, Value = cv });
                
                
                // vpi is the period parity, 0 in the first 6.1 minutes and 1 in the next,
                // alternating; vpis is the minutes elapsed within the current period.
                var vpi = (int) (cms / periodWidth.TotalMinutes)%2;
                var vpis = cms % periodWidth.TotalMinutes;
                // Scales the in-period position onto a table index; e.g. at cms = 7, vpi = 1, vpis
                // = 0.9 and vpy = (int)(96 × 0.9 / 6.1) = 14, so this odd period reads bns[95 −
                // 14] = bns[81].
                var vpy = (int)(bns.Count() * vpis / periodWidth.TotalMinutes);
                if (vpy < 0) vpy = 0;
                else if (vpy > bns.Count()) vpy = bns.Count() - 1;
                double cf;
                // Even periods read the table forward and odd periods backward, so the trace
                // reverses at each boundary instead of jumping; the stored thickness is the entry
                // divided by 100.
                if (vpi == 0) cf = bns[vpy];
                else cf = bns[bns.Count()-1-vpy];
                tlst.Add(new TimeValue{Time = ctime ,Value = cf/100});
                
                
                
                // The first boundary lies one period after start, and a new one a period further
                // is appended whenever a sample reaches the last, giving boundaries near 6.1,
                // 12.2, 18.3, 24.4 and 30.5 minutes, the last beyond the final sample; each
                // limit's Value is the parity at the sample that appended it.
                if (limitLst.Count() == 0)
                {
                    limitLst.Add(new TimeValue{Time = nowTime+periodWidth ,Value = vpi});
                }
                else if (ctime >= limitLst.Last().Time)
                {
                    limitLst.Add(new TimeValue{Time = limitLst.Last().Time+periodWidth ,Value = vpi});
                }
            }
            
            List<TimeValue> flst = new List<TimeValue>();
            double lfl = 0;
            // Film length integrates the velocity's deviation from its mean: each second adds (v −
            // avg) × 1/60, so a sample 2 above the mean adds about 0.033.
            var avgv  = vlst.Average(tv=>tv.Value);
            foreach (var vl in vlst)
            {
                lfl += (vl.Value - avgv) * TimeSpan.FromSeconds(1).TotalMinutes;
                flst.Add(new TimeValue{Time = vl.Time ,Value = lfl});
            }
            
            // Subtracting the minimum makes the lowest film-length value 0 and all others
            // non-negative; this mutates the TimeValue objects in place, so each raises its own
            // change event.
            var vminFl = flst.Min(tv => tv.Value);
            foreach (var fl in flst)
            {
                fl.Value -= vminFl;
            }
            
            
            // Collects only the second period's film length, from the first boundary through the
            // second inclusive, and stops once past it; at one sample per second that is about 367
            // values. It needs at least two boundaries, which the 30-minute run provides.
            var vflt = new List<double>();
            foreach (var ft in flst)
            {
                if (ft.Time >= limitLst[0].Time && ft.Time <= limitLst[1].Time)
                {
                    vflt.Add(ft.Value);
                }
                else if (ft.Time > limitLst[1].Time)
                {
                    break;
                }
            }
            
            // The Random is unseeded, so the noise generally differs between runs.
            var flr = new Random();
            var newv = new List<double>();
            foreach (var vs in vflt)
            {
                // NextDouble() − 0.5 adds uniform noise in [−0.5, 0.5) to each film-length value.
                newv.Add(vs+flr.NextDouble()-0.5);
            }
            
            
            
            var vls = new List<List<double>>();
            
            // One frame per pair of consecutive boundaries, so five boundaries give four frames.
            // Each entry t becomes (t plus noise within ±1 % of t) / 100; for t = 3600 the result
            // lies within 36 ± 0.36.
            for (int i = 0; i < limitLst.Count()-1; i++)
            {
                var v = new List<double>();
                v.AddRange(bns.Select(t=>(t + (flr.NextDouble() - 0.5) * t * 2 / 100)/100));
                vls.Add(v);
            }
            
            
            foreach (var tv in limitLst)
            {
                LimitValues.Add(tv);
            }
            // Announces LimitValues once, after all boundaries are added, because the List itself
            // raises no notifications.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(LimitValues)));
            // Thins each series to 100 points by taking index Count × i / 100 with integer
            // division; for 1800 samples, i = 1 picks index 18 and i = 99 picks index 1782. With
            // fewer than 100 samples some indices repeat.
            for (int i = 0; i < 100; i++)
            {
                var cv = vlst.Count() * i / 100;
                if (cv >= vlst.Count()) cv = vlst.Count() - 1;
                VelocityValues.Add(vlst[cv]);
            }
            // Thickness is thinned the same way, with the same indices as velocity since both
            // lists hold 1800 samples.
            for (int i = 0; i < 100; i++)
            {
                var cv = tlst.Count() * i / 100;
                if (cv >= tlst.Count()) cv = tlst.Count() - 1;
                ThicknessValues.Add(tlst[cv]);
            }
            // Film length uses the shifted values, so the plotted curve starts from a minimum of
            // 0.
            for (int i = 0; i < 100; i++)
            {
                var cv = flst.Count() * i / 100;
                if (cv >= flst.Count()) cv = flst.Count() - 1;
                FilmLength3DValues.Add(flst[cv]);
            }


            // The noisy second-period values go to CurrFilmLength3D; with about 367 values, i = 50
            // picks index 183.
            for (int i = 0; i < 100; i++)
            {
                var cv = newv.Count() * i / 100;
                if (cv >= newv.Count()) cv = newv.Count() - 1;
                CurrFilmLength3D.Add(newv[cv]);
            }for (int i = 0; i < 100; i++)
            {
                // The clean second-period values go to NewFilmLength3D, thinned with the same
                // indices as the noisy copy.
                var cv = vflt.Count() * i / 100;
                if (cv >= vflt.Count()) cv = vflt.Count() - 1;
                NewFilmLength3D.Add(vflt[cv]);
            }

            // Each frame becomes a fully smoothed line titled by its zero-based index, with point
            // markers hidden by a zero size.
            for (int i = 0; i < vls.Count(); i++)
            {
                var vl = vls[i];
                FrameSeries.Add(new LineSeries
                {
                    Title = i.ToString(),
                    Values = new ChartValues<double>(vl),
                    LineSmoothness = 1, //0: straight lines, 1: really smooth lines
                    StrokeThickness = 3,
                    PointGeometrySize = 0
                });
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Every setter in the view model calls this with its own property name, and only after
            // its field has changed.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
