/*
 * View model that sits between a page and a CalFilmLen calculator, forwarding page commands to it
 * and turning its results into chart data. Init must run after construction: it stores the two
 * services, creates and initialises the calculator, links Is3D, FilmLength, VelocityFilter and
 * Velocity1 to their counterparts, and only then subscribes to the calculator's change
 * notifications. Those notifications drive all chart updates: long time series are cut to 100
 * points for display, while averages and extremes are computed from the full series. Applying a
 * film length writes it to the detect service directly, and save and load pass a chosen file path
 * to the calculator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Blowing.IService;
using GalaSoft.MvvmLight.Command;
using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Configurations;
using Microsoft.Win32;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    public class PgBlowingExtVm : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reassigned, not copied, from the calculator whenever its LimitValues change.
        /// </summary>
        public List<TimeValue> LimitValues { get; private set; }
        public ChartValues<TimeValue> VelocityValues { get; } = new ChartValues<TimeValue>();
        public ChartValues<TimeValue> ThicknessValues { get; } = new ChartValues<TimeValue>();
        public ChartValues<TimeValue> FilmLength3DValues { get; } = new ChartValues<TimeValue>();
        public ChartValues<double> CurrFilmLength3D { get; } = new ChartValues<double>();
        public ChartValues<double> NewFilmLength3D { get; } = new ChartValues<double>();
        public SeriesCollection FrameSeries { get; } = new SeriesCollection();

        public bool Is3D { get; set; }
        /// <summary>
        /// 膜距离
        /// </summary>
        public double FilmLength { get; set; }
        public int GetDataMinute { get; set; }
        /// <summary>
        /// 查找落膜区段
        ///  设定膜距离上下此范围内寻找落膜
        /// </summary>
        public int FLRange { get; set; } = 5;
        /// <summary>
        /// 滤波窗口
        /// </summary>
        public int VelocityFilter { get; set; }
        /// <summary>
        /// 速度计算间隔时间
        /// </summary>
        public double Velocity1 { get; set; }


        /// <summary>
        /// Taken from the full velocity series, not from the 100 displayed points.
        /// </summary>
        public double VAvg { get; private set; }
        public double VMax { get; private set; }
        public double VMin { get; private set; }
        /// <summary>
        /// Taken from the full 3D film length series, not from the 100 displayed points.
        /// </summary>
        public double FAvg { get; private set; }
        public double FMax { get; private set; }
        public double FMin { get; private set; }

        public Func<double, string> YFormatter { get; set; }
        public Func<double, string> DateTimeFormatter { get; set; }
        public Func<double, string> BoltNoFormatter { get; set; }

        public CartesianMapper<TimeValue> MapperTv { get; set; }

        public RelayCommand GetDataCmd { get; private set; }
        public RelayCommand UpdateVCmd { get; private set; }
        public RelayCommand UpdateFilmLength3DCmd { get; private set; }
        public RelayCommand ApplyFilmLength3DCmd { get; private set; }
        public RelayCommand UpdateFramesCmd { get; private set; }
        public RelayCommand CalCmd { get; private set; }
        public RelayCommand ApplyFilmLengthCmd { get; private set; }

        public RelayCommand SaveCmd { get; private set; }
        public RelayCommand LoadCmd { get; private set; }

        /// <summary>
        /// Null until Init runs, so every command that reaches Cfl depends on Init having been
        /// called first.
        /// </summary>
        public CalFilmLen Cfl { get; private set; }
        private IBlowingFixService blowing;
        private IBlowingDetectService rdetect;

        /// <summary>
        /// Only creates the commands; services and the calculator come later from Init.
        /// </summary>
        public PgBlowingExtVm()
        {
            InitCmd();
        }

        public void Init(IBlowingFixService blowing
            , IBlowingDetectService rdetect)
        {
            this.rdetect = rdetect;
            this.blowing = blowing;
           

            // The calculator must exist and be initialised before the bindings below, which name
            // it as their source.
            Cfl = new CalFilmLen();
            Cfl.Init(blowing, rdetect);

            Misc.BindingOperations.SetBinding(rdetect, nameof(Is3D),
                this, nameof(Is3D));
            Misc.BindingOperations.SetBinding(Cfl, nameof(FilmLength),
                this, nameof(FilmLength));
            Misc.BindingOperations.SetBinding(Cfl, nameof(VelocityFilter),
                this, nameof(VelocityFilter));
            Misc.BindingOperations.SetBinding(Cfl, nameof(Velocity1),
                this, nameof(Velocity1));
            // Runs whenever any of the data-range minute values change, keeping the requested
            // download span inside the allowed range.
            Misc.BindingOperations.SetBinding(Cfl, new[]
            {
                nameof(CalFilmLen.DataMaxMinute),
                nameof(CalFilmLen.DataMinMinute),
                nameof(CalFilmLen.DataBestMinute),
            }, () =>
            {
                // Out-of-range values fall back to the best value rather than the nearest bound,
                // e.g. min 1, max 10, best 5 and a request of 20 gives 5, not 10.
                if (GetDataMinute < Cfl.DataMinMinute)
                    GetDataMinute = Cfl.DataBestMinute;
                else if (GetDataMinute > Cfl.DataMaxMinute)
                    GetDataMinute = Cfl.DataBestMinute;
            });
            Init1();

            // Subscribed last, so changes made while the bindings are being set up do not reach
            // the chart handler.
            Cfl.PropertyChanged += CalFilmLen_PropertyChanged;
        }
        public void InitCmd()
        {
            GetDataCmd = new RelayCommand(GetData);
            UpdateVCmd = new RelayCommand(UpdateVelocity);
            UpdateFilmLength3DCmd = new RelayCommand(UpdateFilmLength3D);
            ApplyFilmLength3DCmd = new RelayCommand(ApplyFilmLength3D);
            UpdateFramesCmd = new RelayCommand(UpdateFrames);
            CalCmd = new RelayCommand(Cal);
            ApplyFilmLengthCmd = new RelayCommand(ApplyFilmLength);
            SaveCmd = new RelayCommand(Save);
            LoadCmd = new RelayCommand(Load);
        }


        /// <summary>
        /// Copies each changed calculator result into the matching chart collection, matched by
        /// property name; names not listed here are ignored.
        /// </summary>
        void CalFilmLen_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Cfl.LimitValues))
            {
                LimitValues = Cfl.LimitValues;
            }
            else if (e.PropertyName == nameof(Cfl.VelocityValues))
            {
                // Cleared first so the chart holds exactly the newest 100 samples instead of
                // appending to old ones.
                VelocityValues.Clear();
                var vs = Cfl.VelocityValues;
                // Takes 100 points spaced evenly by index: with 250 values, i = 1 picks index 2
                // and i = 99 picks index 247; with 50 values each index appears twice. The series
                // must hold at least one value for the indexing and the statistics below.
                for (int i = 0; i < 100; i++)
                {
                    var indx = vs.Count() * i / 100;
                    if (indx >= vs.Count()) indx = vs.Count() - 1;
                    VelocityValues.Add(vs[indx]);
                }
                VAvg = vs.Average(tv => tv.Value);
                VMax = vs.Max(tv => tv.Value);
                VMin = vs.Min(tv => tv.Value);
            }
            else if (e.PropertyName == nameof(Cfl.ThicknessValues))
            {
                ThicknessValues.Clear();
                var vs = Cfl.ThicknessValues;
                for (int i = 0; i < 100; i++)
                {
                    var indx = vs.Count() * i / 100;
                    if (indx >= vs.Count()) indx = vs.Count() - 1;
                    ThicknessValues.Add(vs[indx]);
                }
            }
            else if (e.PropertyName == nameof(Cfl.FilmLength3DValues))
            {
                FilmLength3DValues.Clear();
                var vs = Cfl.FilmLength3DValues;
                for (int i = 0; i < 100; i++)
                {
                    var indx = vs.Count() * i / 100;
                    if (indx >= vs.Count()) indx = vs.Count() - 1;
                    FilmLength3DValues.Add(vs[indx]);
                }
                FAvg = vs.Average(tv => tv.Value);
                FMax = vs.Max(tv => tv.Value);
                FMin = vs.Min(tv => tv.Value);
            }
            else if (e.PropertyName == nameof(Cfl.CurrFilmLength3D))
            {
                CurrFilmLength3D.Clear();
                foreach (var a in Cfl.CurrFilmLength3D)
                    CurrFilmLength3D.Add(a);
            }
            else if (e.PropertyName == nameof(Cfl.NewFilmLength3D))
            {
                NewFilmLength3D.Clear();
                foreach (var a in Cfl.NewFilmLength3D)
                    NewFilmLength3D.Add(a);
            }
            else if (e.PropertyName == nameof(Cfl.Frames))
            {
                // All frame series are rebuilt from scratch, one line per frame, in the
                // calculator's frame order.
                FrameSeries.Clear();
                for (int i = 0; i < Cfl.Frames.Count(); i++)
                {
                    var a = Cfl.Frames[i];
                    // The title marks main versus reverse direction and the rotation count in
                    // brackets.
                    var title = ((a.Direction == Misc.DIRECTION.MAIN)
                        ? "正" : "反") + string.Format(" [{0}]", a.RotationCnt);
                    // R is shown to three decimals only for frames flagged valid.
                    if (a.IsVaild) title += string.Format(" R={0:F3}", a.R);
                    FrameSeries.Add(new LineSeries
                    {
                        Title = title,
                        Values = new ChartValues<double>(a.Thicks),
                        LineSmoothness = 1,//0 - straight lines, 1 - really smooth lines
                        StrokeThickness = 3,
                        PointGeometrySize = 0,
                    });
                }
            }
        }

        private void Init1()
        {

            //Configuring LiveCharts to handle X values as DateTime, a DateTime is always the number of ticks since 01/01/0001  
            MapperTv = Mappers.Xy<TimeValue>().X(value => value.Time.Ticks).Y(value => value.Value);

            // Turns the tick-based X value from MapperTv back into a clock time for the axis
            // labels.
            DateTimeFormatter = value => new DateTime((long)value).ToString("HH:mm:ss");
            // Axis values are zero-based bolt indexes, shown one-based: 0 is labelled 1.
            BoltNoFormatter = value => (value + 1).ToString();
            YFormatter = value => value.ToString("F1");
        }

        public void GetData()
        {
            Cfl.DownloadData(GetDataMinute);
        }

        public void UpdateVelocity()
        {
            Cfl.UpdateVelocityValues(VelocityFilter);
        }

        public void UpdateFilmLength3D()
        {
            Cfl.UpdateFilmLength3D(Velocity1);
        }
        public void ApplyFilmLength3D()
        {
            Cfl.SetFilmLength3D();
        }

        public void UpdateFrames()
        {
            Cfl.SetFilmLength(FilmLength);
        }

        public void Cal()
        {
            // Searches a window centred on the set film length: FilmLength 20 with FLRange 5
            // searches 15 to 25.
            Cfl.Cal(FilmLength - FLRange, FilmLength + FLRange);
        }

        public void ApplyFilmLength()
        {
            // The value must be set before Apply so that Apply commits the new film length.
            rdetect.FilmLength = FilmLength;
            rdetect.Apply();
            Window_Tip.Show("应用成功", $"膜距离 设置为{FilmLength:F1}m",
                TimeSpan.FromSeconds(2));
        }

        public void Save()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            // The default name is the current local time as yyyyMMdd_HHmmss with a .json
            // extension; nothing is written if the dialog is cancelled.
            sfd.FileName = string.Format("{0:yyyyMMdd_HHmmss}.json", DateTime.Now);
            if (sfd.ShowDialog() == true)
            {
                Cfl.Save(sfd.FileName);

                Window_Tip.Show("保存成功", $"保存到{sfd.FileName}",
                    TimeSpan.FromSeconds(2));
            }
        }

        public void Load()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = ".json";
            if (ofd.ShowDialog() == true)
            {
                // The calculator is only asked to load when the user confirms a file; the tip then
                // names that file for two seconds.
                Cfl.Load(ofd.FileName);

                Window_Tip.Show("加载成功", $"读取 {ofd.FileName}",
                    TimeSpan.FromSeconds(2));
            }
        }
    }
}
