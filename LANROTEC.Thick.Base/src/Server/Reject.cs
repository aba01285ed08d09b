/*
 * Filters one frame of grid values against a target. DoFrameFilter smooths the frame, measures
 * local spread, flags cells below a fraction of the target or with too wide a spread, and blanks
 * each flagged run plus a margin. The working arrays hold one cell per grid, PosLen / PosOfGrid
 * long, and are rebuilt and cleared whenever either property changes. The frame itself is
 * overwritten only when Enable is true.
 */
using System.ComponentModel;

namespace LANROTEC.Thick.Base.Server {
    public class Reject : IService.IRejectService,INotifyPropertyChanged,Misc.ISaveToXml{
        #region property
        public bool Enable { get => enable; 
            set{ if (enable == value) return; enable = value; NotifyPropertyChanged("Enable"); } }

        public int Number { get => number; 
            set{ if (number == value) return; number = value; NotifyPropertyChanged("Number"); } }

        public double ThresholdRatio { get => threshold_ratio;
            set { if (threshold_ratio == value) return; threshold_ratio = value; NotifyPropertyChanged("ThresholdRatio"); } }

        public bool IsPercent { get => ispercent; 
            set { if (ispercent == value) return; ispercent = value; NotifyPropertyChanged("IsPercent"); } }

        public double PSigma { get => psigma;
            set { if (psigma == value) return; psigma = value; NotifyPropertyChanged("PSigma"); } }
        public int Sigma { get => sigma;
            set { if (sigma == value) return; sigma = value; NotifyPropertyChanged("Sigma"); } }

        public int Range1 { get => range1;
            set { if (range1 == value) return; range1 = value; NotifyPropertyChanged("Range1"); } }

        public int Range2 { get => range2;
            set { if (range2 == value) return; range2 = value; NotifyPropertyChanged("Range2"); } }

        /// <summary>
        /// Set only by DoFrameFilter, to the target of the last processed frame.
        /// </summary>
        public int Target { get => target;
            private set { if (target == value) return; target = value; NotifyPropertyChanged("Target"); } }

        public int PosLen { get => poslen; set { if (poslen == value) return; poslen = value; NotifyPropertyChanged("PosLen"); } }
        public int PosOfGrid { get => posofgrid; set { if (posofgrid == value) return; posofgrid = value; NotifyPropertyChanged("PosOfGrid"); } }

        /// <summary>
        /// These return the live arrays, and Resize replaces them, so a reference taken before
        /// PosLen or PosOfGrid changes keeps pointing at the old arrays.
        /// </summary>
        public int[] FilterDatas { get => filterdats; }
        public int[] RejectDatas { get => rejectdats; }
        public int[] SigmaDatas { get => sigmadats; }

        #endregion property
        #region  member
        bool enable;
        int number;
        double threshold_ratio;
        bool ispercent;
        double psigma;
        int sigma;
        int range1;
        int range2;
        int target;
        int poslen = 8900;
        int posofgrid = 10;

        bool[] bfilterdats;
        int[] filterdats;
        int[] rejectdats;
        int[] sigmadats;

        public int dats_len;

        string param_path = "reject.xml";
        #endregion  member


        /// <summary>
        /// SetDefault runs before the PropertyChanged handler is attached, so its assignments do
        /// not trigger Resize; it calls Resize itself.
        /// </summary>
        public Reject() {
            SetDefault();
            PropertyChanged += Reject_PropertyChanged;
        }
        public Reject(string param_path) {
            if (!string.IsNullOrEmpty(param_path)) this.param_path = param_path;
            SetDefault();
            Load();
            PropertyChanged += Reject_PropertyChanged;
        }

        /// <summary>
        /// With the default PosLen 8900 and PosOfGrid 10, the arrays get 890 cells.
        /// </summary>
        void SetDefault() {
            Enable = false;
            Number = 1;
            ThresholdRatio = 0.93;
            Range1 = 10;
            Range2 = Range1;
            Sigma = 80;

            int dats_len = PosLen / PosOfGrid;
            Resize(dats_len);
        }

        void Resize(int size) {
            dats_len = size;
            filterdats = new int[dats_len];
            rejectdats = new int[dats_len];
            sigmadats = new int[dats_len];
            bfilterdats = new bool[dats_len];
            Clear();
        }

        private void Reject_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "PosLen" || e.PropertyName == "PosOfGrid") {
                int length = PosLen / PosOfGrid;
                Resize(length);
            }
        }
        public void Clear() {
            for (int i = 0; i < dats_len; i++)
                filterdats[i] = Misc.MyBase.NULL_VALUE;
            for (int i = 0; i < dats_len; i++)
                rejectdats[i] = Misc.MyBase.NULL_VALUE;
            for (int i = 0; i < dats_len; i++)
                sigmadats[i] = Misc.MyBase.NULL_VALUE;
            for (int i = 0; i < dats_len; i++)
                bfilterdats[i] = false;
        }

        /// <summary>
        /// Builds a frame of 6000 with a ramp added across cells 200 to 299 and filters it against
        /// 6100. With the default ratio the threshold is (int)(6100 × 0.93) = 5673.
        /// </summary>
        public void Test() {
            int[] frame = new int[dats_len];
            for (int i = 0; i < frame.Length; i++) {
                frame[i] = 6000;
            }
            for (int i = 200; i < 300; i++) {
                frame[i] += i - 200;
            }
            DoFrameFilter(6100, 0, frame);
        }

        public void Load() {
            Misc.SaveToXmlHepler.Load(param_path, this);
        }

        public void Save() {
            Misc.SaveToXmlHepler.Save(param_path, this);
        }

        public void Apply() {
            Save();
        }

        /// <summary>
        /// Places the frame at start_grid and truncates it so it never runs past dats_len. For
        /// example, with dats_len 890, start_grid 850 and a 100-cell frame, only 40 cells are
        /// copied.
        /// </summary>
        public void DoFrameFilter(int target,int start_grid, int[] frame) {
            Clear();
            int dat_len = frame.Length;
            if (start_grid + dat_len > this.dats_len) {
                dat_len = this.dats_len - start_grid;
            }
            //超出有效数据范围
            System.Array.Copy(frame, 0, rejectdats, start_grid, dat_len);

            //滤波
            int shift_grids = Range1 / PosOfGrid;
            // The smoothing window reaches Range1 / PosOfGrid cells on each side, clamped to the
            // array; the defaults give one neighbour per side. Cells outside the copied range
            // still hold NULL_VALUE from Clear.
            for (int i = start_grid; i < dat_len + start_grid; i++) {
                int left = i - shift_grids;
                int right = i + shift_grids;
                if (left < 0)
                    left = 0;
                if (right >= this.dats_len)
                    right = this.dats_len - 1;
                filterdats[i] = Misc.MyMath.Avg(rejectdats, left, right);
            }
            //取sigma
            for (int i = start_grid; i < dat_len + start_grid; i++) {
                // Number is used directly in cells, not divided by PosOfGrid. The spread is
                // measured on the smoothed values, not the raw ones.
                int left = i - Number;
                int right = i + Number;
                if (left < 0)
                    left = 0;
                if (right >= this.dats_len) {
                    right = this.dats_len - 1;
                }
                sigmadats[i] = Misc.MyMath.Sigma(filterdats, left, right);
            }
            //过滤
            //1.比阈值还小
            int threshold = (int)(target * ThresholdRatio);
            // Only valid raw cells are compared here, so a missing value is never flagged by this
            // test alone.
            for(int i = start_grid; i < dat_len + start_grid; i++) {
                if (Misc.MyBase.ISVALIDATA(rejectdats[i]) && rejectdats[i] < threshold) {
                    bfilterdats[i] = true;
                }
            }
            //2.sigma过大
            int max_sigma = Sigma;
            // Flags a cell whose spread is not valid data, as well as one whose spread exceeds
            // Sigma (default 80).
            for (int i = start_grid; i < dat_len + start_grid; i++) {
                if (!Misc.MyBase.ISVALIDATA(sigmadats[i]) || sigmadats[i] > max_sigma) {
                    bfilterdats[i] = true;
                }
            }


            //删除
            int left_grid = -1;
            // left_grid and right_grid track the current run of flagged cells. When an unflagged
            // cell ends the run, the run widened by Range2 / PosOfGrid cells per side is erased,
            // and setting i to right resumes the loop past it. For example, flags at 5 and 6 with
            // a one-cell margin erase cells 4 to 7, and the loop resumes at 8.
            int right_grid = -1;
            int shift_grids2 = Range2 / PosOfGrid;
            for(int i = start_grid; i < start_grid + dat_len; i++) {
                if (bfilterdats[i]) {
                    if (left_grid == -1) {
                        left_grid = i;
                    }
                    right_grid = i;
                }else {
                    if (left_grid != -1) {
                        int left = left_grid - shift_grids2;
                        int right = right_grid + shift_grids2;
                        if (left < 0)
                            left = 0;
                        if (right >= this.dats_len)
                            right = this.dats_len - 1;
                        for (; left <= right; left++) {
                            rejectdats[left] = Misc.MyBase.NULL_VALUE;
                        }
                        left_grid = -1;
                        i = right;
                    }
                }
            }
            // A run that reaches the end of the frame is never closed inside the loop, so it is
            // erased here with the same margin.
            if (left_grid != -1) {
                int left = left_grid - shift_grids2;
                int right = right_grid + shift_grids2;
                if (left < 0)
                    left = 0;
                if (right >= this.dats_len)
                    right = this.dats_len - 1;
                for (; left <= right; left++) {
                    rejectdats[left] = Misc.MyBase.NULL_VALUE;
                }
                left_grid = -1;
            }

            // When disabled, the caller's frame stays untouched and only the exposed arrays show
            // the result. When enabled, cells past the copied length become NULL_VALUE.
            if (Enable) {
                //删除或滤波后的数据
                System.Array.Copy(rejectdats, start_grid, frame, 0, dat_len);
                for(int i = dat_len; i < frame.Length; i++) {
                    frame[i] = Misc.MyBase.NULL_VALUE;
                }
            }

            // Target notifies only when the value changes, while the three array notifications are
            // raised after every frame.
            Target = target;
            NotifyPropertyChanged("FilterDatas");
            NotifyPropertyChanged("RejectDatas");
            NotifyPropertyChanged("SigmaDatas");

        }

        protected void NotifyPropertyChanged(string propertyName) {
            if (this.PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string[] GetSavePropertyNames() {
            return new string[] {
                "Enable","ThresholdRatio","Range1","Range2","Sigma"
            };
        }
    }
}
