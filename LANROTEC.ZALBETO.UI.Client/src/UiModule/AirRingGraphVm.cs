/*
 * Feeds a heating-chart view with LiveCharts series and MvvmLight commands, mirroring per-channel
 * data held by three injected services. Init must run before any command or refresh, because it
 * stores the services, subscribes to their PropertyChanged events and does the first fill of every
 * ChartValues collection. After that, each service property change named in the handlers clears
 * and refills the matching collection. The refills also update averages such as HSvAvg, which move
 * the Y axis window. Commands forward user actions to the heat-cell and feedback services, using
 * SelectBoltNo and SelectBoltNoWidth as a 1-based channel range for offset edits.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.ZALBETO.IService;
using GalaSoft.MvvmLight.Command;
using LiveCharts;
using LiveCharts.Configurations;
using Misc;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LANROTEC.ZALBETO.UI.Client.UiModule
{
    public class AirRingGraphVm : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies ChannelCnt, BoltCnt and Step, and handles saving, loading, undo and auto mode.
        /// It is null until Init runs.
        /// </summary>
        private IFeedbackHeatService mFeedback;
        private IHeatBufService mHeatBuf;
        /// <summary>
        /// Target of the offset, base, smoothing, apply and clear operations, and the source of
        /// every numeric series except the stability flags.
        /// </summary>
        private IHeatCellService mHeatCell;
        /// <summary>
        /// Stored by Init for the long-press hookup. It is also the anchor used to find the owner
        /// window for the save and load dialogs.
        /// </summary>
        private Button btnClearH;

        /// <summary>
        /// Wired to the clear button in Init. Its long click clears pre-heats, and its IsOK flag
        /// decides whether Clear also clears offsets.
        /// </summary>
        public LongPress LPress { get; } = new LongPress();

        public AirRingGraphVm()
        {
            // Pads the label to six characters, so 25 becomes "25℃" and then "   25℃", which keeps
            // tick labels a steady width.
            YFormatter = y => { var t = y.ToString() + "℃"; return string.Format("{0,6}", t); };

            // Every mapper plots item index + 1 on X, so the first channel sits at 1, matching the
            // bounds computed by UpdateAxisX.
            MapperPreHeats = Mappers.Xy<int>()
                .X((value, index) => index + 1)
                .Y((value, index) => value);

            // Thickness percentages are multiplied by Kp only when plotted, so 0.8 with the
            // default Kp of 3 plots at 2.4 while the stored value stays 0.8.
            MapperThickPercents = Mappers.Xy<double>()
                .X((value, index) => index + 1)
            .Y((value) => value * Kp);

            // The same points as MapperThickPercents, filled by the bolt's stability flag.
            MapperThickPercentsWithIsStable = Mappers.Xy<double>()
                .X((value, index) => index + 1)
                .Y((value) => value * Kp)
                .Fill((value, index) => index < IsStables.Count && IsStables[index] ? Brushes.Green : Brushes.Red);

            // Integer mapper that plots values unscaled.
            Mapper = Mappers.Xy<int>()
                .X((value, index) => index + 1)
                 .Y((value) => value);

            // The commands are created here, but their handlers use the services, so they only
            // work after Init.
            AddCmd = new RelayCommand(Add);
            SubCmd = new RelayCommand(Sub);
            UndoCmd = new RelayCommand(Undo);
            CalCmd = new RelayCommand(Cal);

            BaseUpCmd = new RelayCommand(BaseUp);
            BaseDownCmd = new RelayCommand(BaseDown);

            ApplyCmd = new RelayCommand(Apply);
            SaveCmd = new RelayCommand(Save);
            LoadCmd = new RelayCommand(Load);
            EnableCmd = new RelayCommand(EnableAuto);
            SmoothCmd = new RelayCommand(Smooth);

            ClearCmd = new RelayCommand(Clear);
        }

        /// <summary>
        /// Drops the selection range before applying, so later Add or Sub presses do nothing until
        /// a new range is chosen.
        /// </summary>
        private void Apply()
        {
            SelectBoltNo = -1;
            SelectBoltNoWidth = 0;
            mHeatCell.HeatApply();
        }

        /// <summary>
        /// Lowers the offset of each selected channel by Step. SelectBoltNo is 1-based and the
        /// width counts channels, so SelectBoltNo 5 with width 3 touches indexes 4, 5 and 6.
        /// Indexes outside 0..ChannelCnt-1 are skipped, and the cleared state (-1, width 0) runs no
        /// iterations.
        /// </summary>
        private void Sub()
        {
            for (int i = 0; i < SelectBoltNoWidth; i++)
            {
                int boltNo = SelectBoltNo - 1 + i;
                if (boltNo >= 0 && boltNo < mFeedback.ChannelCnt)
                {
                    mHeatCell.ModifyOffset(boltNo, -mFeedback.Step);
                }
            }
        }

        /// <summary>
        /// Mirror of Sub that raises each selected channel's offset by Step, with the same range
        /// and bounds rules.
        /// </summary>
        private void Add()
        {
            for (int i = 0; i < SelectBoltNoWidth; i++)
            {
                int boltNo = SelectBoltNo - 1 + i;
                if (boltNo >= 0 && boltNo < mFeedback.ChannelCnt)
                {
                    mHeatCell.ModifyOffset(boltNo, mFeedback.Step);
                }
            }
        }

        /// <summary>
        /// The services are stored before UpdateAxisX and the fills because both read them. The
        /// handlers are added without removal, so each call adds another subscription.
        /// </summary>
        public void Init(IFeedbackHeatService feedback, IHeatBufService heatBuf, IHeatCellService heatCell, Button button_clear_h)
        {
            mFeedback = feedback;
            mHeatBuf = heatBuf;
            mHeatCell = heatCell;

            FeedbackHeat = mFeedback;
            mFeedback.PropertyChanged += mFeedbackHeatService_PropertyChanged;
            mHeatCell.PropertyChanged += MHeatCell_PropertyChanged;
            mHeatBuf.PropertyChanged += MHeatBuf_PropertyChanged;

            // Axis bounds and series are filled once here, because the change handlers only react
            // to later changes.
            UpdateAxisX();

            DataBindAll_Thicks();
            DataBindAll_HeatOffsets();
            DataBindAll_Heats();
            DataBindAll_PreHeats();
            DataBindAll_Currs();

            BindingOperations.SetBinding(mHeatCell, "Kp", this, "Kp");
            BindingOperations.SetBinding(mHeatCell, "MaxHeat", this, "MaxHeat");

            btnClearH = button_clear_h;
            LPress.Init(btnClearH);
            // A long click clears pre-heats rather than offsets; Clear handles the offset path.
            LPress.LongClick += (s, e) =>
             {
                 mHeatCell.ClearPreHeats();
             };
        }

        /// <summary>
        /// Only BoltIsStable changes matter here; other names are ignored.
        /// </summary>
        private void MHeatBuf_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BoltIsStable") { DataBindAll_IsStables(); }
        }

        /// <summary>
        /// Maps each heat-cell property name to the refill for its series; names not listed are
        /// ignored.
        /// </summary>
        private void MHeatCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ThickPercents") { DataBindAll_Thicks(); }
            else if (e.PropertyName == "Heats") { DataBindAll_Heats(); }
            else if (e.PropertyName == "Offsets") { DataBindAll_HeatOffsets(); }
            else if (e.PropertyName == "PreHeats") { DataBindAll_PreHeats(); }
            else if (e.PropertyName == "Currs") { DataBindAll_Currs(); }
        }

        /// <summary>
        /// Only channel-count changes move the X bounds; BoltCnt changes are not watched here.
        /// </summary>
        private void mFeedbackHeatService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChannelCnt") { UpdateAxisX(); }
        }

        /// <summary>
        /// Each DataBindAll_ method clears its collection and copies the service's current values
        /// in, so a null source leaves the series empty.
        /// </summary>
        private void DataBindAll_Thicks()
        {
            ThickPercents.Clear();
            if (mHeatCell.ThickPercents != null) ThickPercents.AddRange(mHeatCell.ThickPercents);
        }

        private void DataBindAll_Heats()
        {
            Heats.Clear();
            if (mHeatCell.Heats != null)
            {
                // Setting HSvAvg also raises YMax and YMin, so the heat chart recentres on the new
                // average.
                HSvAvg = mHeatCell.Heats.Average();
                Heats.AddRange(mHeatCell.Heats);
            }
        }

        private void DataBindAll_HeatOffsets()
        {
            HeatOffsets.Clear();
            if (mHeatCell.Offsets != null) HeatOffsets.AddRange(mHeatCell.Offsets);
        }

        private void DataBindAll_PreHeats()
        {
            PreHeats.Clear();
            if (mHeatCell.PreHeats != null)
            {
                PreHeatsAvg = mHeatCell.PreHeats.Average();
                PreHeats.AddRange(mHeatCell.PreHeats);
            }
        }

        private void DataBindAll_Currs()
        {
            Currs.Clear();
            if (mHeatCell.Currs != null)
            {
                Currs.AddRange(mHeatCell.Currs);
                HPvAvg = mHeatCell.Currs.Average();
            }
        }

        /// <summary>
        /// The fill lambda of MapperThickPercentsWithIsStable reads IsStables. The mapper name is
        /// raised so bound charts re-read it after the flags change.
        /// </summary>
        private void DataBindAll_IsStables()
        {
            IsStables.Clear();
            if (mHeatBuf.BoltIsStable != null) IsStables.AddRange(mHeatBuf.BoltIsStable);
            NotifyPropertyChanged("MapperThickPercentsWithIsStable");
        }

        /// <summary>
        /// Pads each side by half of ChannelCnt / BoltCnt. With 48 channels and 24 bolts, XMin =
        /// 0.5 - 1 = -0.5 and XMax = 48 + 0.5 + 1 = 49.5. Multiplying by 0.5 first makes the
        /// division floating-point.
        /// </summary>
        private void UpdateAxisX()
        {
            XMin = 0.5 - 0.5 * mFeedback.ChannelCnt / mFeedback.BoltCnt;
            XMax = mFeedback.ChannelCnt + 0.5 + 0.5 * mFeedback.ChannelCnt / mFeedback.BoltCnt;
        }

        private Func<double, string> yFormatter;
        public Func<double, string> YFormatter
        {
            get { return yFormatter; }
            private set { if (Equals(yFormatter, value)) return; yFormatter = value; NotifyPropertyChanged("YFormatter"); }
        }

        private double xMax;
        public double XMax
        {
            get { return xMax; }
            private set { if (xMax == value) return; xMax = value; NotifyPropertyChanged("XMax"); }
        }

        private double xMin;
        public double XMin
        {
            get { return xMin; }
            private set { if (xMin == value) return; xMin = value; NotifyPropertyChanged("XMin"); }
        }

        /// <summary>
        /// Heat window centred on the truncated average: HSvAvg 215.7 with MaxHeat 100 gives 165 to
        /// 265.
        /// </summary>
        public double YMax { get { return (int)HSvAvg + MaxHeat / 2; } }
        public double YMin { get { return (int)HSvAvg - MaxHeat / 2; } }
        /// <summary>
        /// One tenth of MaxHeat, truncated, with a floor of 10: 300 gives 30 and 50 gives 10.
        /// </summary>
        public double YStep { get { int w = (int)MaxHeat / 10; if (w < 10) w = 10; return w; } }
        /// <summary>
        /// Offset chart window, MaxHeat wide and centred on zero.
        /// </summary>
        public double YMaxOffset { get { return MaxHeat / 2; } }
        public double YMinOffset { get { return -MaxHeat / 2; } }

        /// <summary>
        /// The mapper properties are object-typed and are set only in the constructor; their
        /// setters compare with Equals.
        /// </summary>
        private object mapperPreHeats;
        public object MapperPreHeats
        {
            get { return mapperPreHeats; }
            private set { if (Equals(mapperPreHeats, value)) return; mapperPreHeats = value; NotifyPropertyChanged("MapperPreHeats"); }
        }

        private object mapperThickPercents;
        public object MapperThickPercents
        {
            get { return mapperThickPercents; }
            private set { if (Equals(mapperThickPercents, value)) return; mapperThickPercents = value; NotifyPropertyChanged("MapperThickPercents"); }
        }

        private object mapperThickPercentsWithIsStable;
        public object MapperThickPercentsWithIsStable
        {
            get { return mapperThickPercentsWithIsStable; }
            private set { if (Equals(mapperThickPercentsWithIsStable, value)) return; mapperThickPercentsWithIsStable = value; NotifyPropertyChanged("MapperThickPercentsWithIsStable"); }
        }

        private object mapper;
        public object Mapper
        {
            get { return mapper; }
            private set { if (Equals(mapper, value)) return; mapper = value; NotifyPropertyChanged("Mapper"); }
        }

        /// <summary>
        /// Average of Heats. YMax and YMin are derived from it, so their names are raised as well.
        /// </summary>
        private double hSvAvg;
        public double HSvAvg
        {
            get { return hSvAvg; }
            set
            {
                if (hSvAvg == value) return;
                hSvAvg = value;
                NotifyPropertyChanged("YMax");
                NotifyPropertyChanged("YMin");
                NotifyPropertyChanged("HSvAvg");
            }
        }

        /// <summary>
        /// Average of Currs, set by DataBindAll_Currs.
        /// </summary>
        private double hPvAvg;
        public double HPvAvg
        {
            get { return hPvAvg; }
            set { if (hPvAvg == value) return; hPvAvg = value; NotifyPropertyChanged("HPvAvg"); }
        }

        private double preHeatsAvg;
        public double PreHeatsAvg
        {
            get { return preHeatsAvg; }
            set { if (preHeatsAvg == value) return; preHeatsAvg = value; NotifyPropertyChanged("PreHeatsAvg"); }
        }

        /// <summary>
        /// Scale applied by both thickness mappers. Changing it raises both mapper names so bound
        /// charts re-read them with the new factor.
        /// </summary>
        private double kp = 3;
        public double Kp
        {
            get { return kp; }
            private set
            {
                if (kp == value) return;
                kp = value;
                NotifyPropertyChanged("MapperThickPercents");
                NotifyPropertyChanged("MapperThickPercentsWithIsStable");
                NotifyPropertyChanged("Kp");
            }
        }

        public double MaxHeat
        {
            get { return maxHeat; }
            private set
            {
                // The Y windows and step are computed from this value, so they are raised alongside it.
                if (maxHeat == value) return;
                maxHeat = value;
                NotifyPropertyChanged("YMax");
                NotifyPropertyChanged("YMin");
                NotifyPropertyChanged("YStep");
                NotifyPropertyChanged("YMaxOffset");
                NotifyPropertyChanged("YMinOffset");
                NotifyPropertyChanged("MaxHeat");
            }
        }

        /// <summary>
        /// 1-based first channel of the selection; -1 means nothing is selected.
        /// </summary>
        private int selectBoltNo = -1;
        public int SelectBoltNo
        {
            get { return selectBoltNo; }
            set { if (selectBoltNo == value) return; selectBoltNo = value; NotifyPropertyChanged("SelectBoltNo"); }
        }

        /// <summary>
        /// Count of channels selected from SelectBoltNo; 0 makes Add and Sub do nothing.
        /// </summary>
        private int selectBoltNoWidth = 0;
        public int SelectBoltNoWidth
        {
            get { return selectBoltNoWidth; }
            set { if (selectBoltNoWidth == value) return; selectBoltNoWidth = value; NotifyPropertyChanged("SelectBoltNoWidth"); }
        }

        /// <summary>
        /// Exposes the feedback service to bindings; it is set once in Init.
        /// </summary>
        private IFeedbackHeatService feedbackHeat;
        public IFeedbackHeatService FeedbackHeat
        {
            get { return feedbackHeat; }
            private set { if (Equals(feedbackHeat, value)) return; feedbackHeat = value; NotifyPropertyChanged("FeedbackHeat"); }
        }

        /// <summary>
        /// The dialog starts with the current HeatsProductName. Once it returns true, an empty
        /// name, any character from Path.GetInvalidFileNameChars or more than 30 characters shows a
        /// warning tip and returns without saving.
        /// </summary>
        private void Save()
        {
            var w = new WdSaveHeatsFile();
            w.Owner = COMMON.GetWindow(btnClearH);
            w.FileName = mFeedback.HeatsProductName;
            if (w.ShowDialog() == true)
            {
                if (string.IsNullOrEmpty(w.FileName)) { Window_WarningTip.Show("异常", "产品名称 为空", TimeSpan.FromSeconds(2)); return; }

                var chs = Path.GetInvalidFileNameChars();
                foreach (var item in chs)
                {
                    if (w.FileName.Contains(item)) { Window_WarningTip.Show("异常", "产品名称 含有非法字符 " + item.ToString(), TimeSpan.FromSeconds(2)); return; }
                }

                if (w.FileName.Length > 30) { Window_WarningTip.Show("异常", "产品名称 > 30字符", TimeSpan.FromSeconds(2)); return; }

                mFeedback.SaveHeats(w.FileName);
                Window_Tip.Show("保存成功", w.FileName, TimeSpan.FromSeconds(2));
            }
        }

        /// <summary>
        /// Hands the feedback service to the dialog, which does the loading; the dialog result is
        /// not checked here.
        /// </summary>
        private void Load()
        {
            var w = new WdLoadHeatsFile();
            w.Owner = COMMON.GetWindow(btnClearH);
            w.Init(mFeedback);
            w.ShowDialog();
        }

        /// <summary>
        /// Flips auto mode on the feedback service each time it runs.
        /// </summary>
        private void EnableAuto() { mFeedback.IsAuto = !mFeedback.IsAuto; }

        /// <summary>
        /// Resets the selection, then clears offsets only while LPress.IsOK is false; the long
        /// click set up in Init clears pre-heats instead.
        /// </summary>
        private void Clear()
        {
            SelectBoltNo = -1;
            SelectBoltNoWidth = 0;
            if (!LPress.IsOK) mHeatCell.ClearOffsets();
        }

        public RelayCommand AddCmd { get; }
        public RelayCommand SubCmd { get; }
        public RelayCommand UndoCmd { get; }
        public RelayCommand CalCmd { get; }
        public RelayCommand BaseUpCmd { get; }
        public RelayCommand BaseDownCmd { get; }
        public RelayCommand ApplyCmd { get; }
        public RelayCommand SaveCmd { get; }
        public RelayCommand LoadCmd { get; }
        public RelayCommand EnableCmd { get; }
        public RelayCommand SmoothCmd { get; }
        public RelayCommand ClearCmd { get; }

        /// <summary>
        /// The series collections are get-only and refilled in place, so bindings to them stay
        /// attached to the same instances.
        /// </summary>
        public ChartValues<double> ThickPercents { get; } = new ChartValues<double>();

        public ChartValues<int> PreHeats { get; } = new ChartValues<int>();
        public ChartValues<int> Heats { get; } = new ChartValues<int>();
        public ChartValues<int> HeatOffsets { get; } = new ChartValues<int>();
        public ChartValues<int> Currs { get; } = new ChartValues<int>();
        /// <summary>
        /// Stability flags used only to colour thickness points, not plotted as a series.
        /// </summary>
        public ChartValues<bool> IsStables { get; } = new ChartValues<bool>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        /// <summary>
        /// Undo goes through the feedback service, while the other forwarders below target the heat
        /// cell.
        /// </summary>
        private void Undo() => mFeedback.Undo();

        private void Cal() => mHeatCell.Cal();

        /// <summary>
        /// The base moves by the same Step that Add and Sub use, up or down.
        /// </summary>
        private void BaseUp() => mHeatCell.ModifyBase(mFeedback.Step);

        private void BaseDown() => mHeatCell.ModifyBase(-mFeedback.Step);

        private void Smooth() => mHeatCell.Smooth();

        /// <summary>
        /// Backing field for MaxHeat. The default of 100 gives a -50 to 50 offset window and a Y
        /// step of 10.
        /// </summary>
        private double maxHeat = 100;
    }
}
