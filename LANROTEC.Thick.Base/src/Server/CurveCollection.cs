/*
 * Converts raw AD readings to values using a calibration table of (AD, Value) points,
 * interpolating on the logarithm of AD (type E) or on straight lines (type Line). A list of
 * correction pairs is turned by ReviseCurve into a RevisedAD for every point: no pairs copies AD,
 * one pair scales or offsets, and two or more blend two ratios across AD. AD2Value interpolates
 * against AD or RevisedAD as the caller's flag picks. CorrectWay, Flag and Curves are persisted
 * through SaveToXmlHepler; the correction list is not saved and Load clears it. Apply clears the
 * pairs before recomputing, so afterwards RevisedAD equals AD.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using Misc;
using Enumerable = System.Linq.Enumerable;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using System.Windows.Threading;

namespace LANROTEC.Thick.Base.Server
{
    /// <summary>
    /// Holds the calibration table, its correction pairs and the settings that choose the
    /// interpolation and correction mode.
    /// </summary>
    public class CurveCollection:ICurveService, INotifyPropertyChanged, ISaveToXml
    {

        #region 对外属性和事件

        CurveCorrectWay correctWay = CurveCorrectWay.OnePointIsScale;
        
        public CurveCorrectWay CorrectWay { get => correctWay;
            set {
                if (correctWay == value) return;
                correctWay = value;
                this.OnPropertyChanged(nameof(CorrectWay));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        CurveType flag;
        public CurveType Flag
        {
            get { return flag; }
            set
            {
                if (flag == value) return;
                flag = value;
                this.OnPropertyChanged(nameof(Flag));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        List<CurveCell> curves = new List<CurveCell>();
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even for the same list, and does
        /// not re-run ReviseCurve.
        /// </summary>
        public List<CurveCell> Curves { get => curves;
            set {
                curves = value;
                this.OnPropertyChanged(nameof(Curves));
            }
        }

        public event ActiveEventHandler ActiveEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion


        #region 属性
        /// <summary>
        /// 曲线修正用数据
        /// </summary>
        List<ExChange> RevisingCurves = new List<ExChange>();

        #endregion




        #region 类型定义

        /// <summary>
        /// One correction pair: ReviseCurve uses CurrAD/OrgAD as a ratio or CurrAD-OrgAD as an
        /// offset.
        /// </summary>
        public class ExChange : ISaveToXml
        {
            public int OrgAD { get; set; }

            public int CurrAD { get; set; }

            /// <summary>
            /// Registers the type with SaveToXmlHepler when ExChange is first used.
            /// </summary>
            static ExChange()
            {
                Misc.SaveToXmlHepler.Regist(typeof(ExChange));
            }


            public string[] GetSavePropertyNames()
            {
                return new string[] 
                {
                    nameof(OrgAD),
                    nameof(CurrAD),
                };
            }
        }

        #endregion


        #region 构造

        /// <summary>
        /// Uses the built-in table with no file; with no correction pairs, ReviseCurve just copies
        /// each AD into RevisedAD.
        /// </summary>
        public CurveCollection()
        {
            this.SetDefault();
            this.ReviseCurve();
        }

        /// <summary>
        /// Default file name, used when the constructor gets a null or empty path.
        /// </summary>
        string param_path = "curve.xml";

        /// <summary>
        /// Defaults are in place before Load runs. Load then sorts whatever table it ends with by
        /// Value, and ReviseCurve fills RevisedAD.
        /// </summary>
        public CurveCollection(string param_path)
        {
            if (!string.IsNullOrEmpty(param_path))
                this.param_path = param_path;

            this.SetDefault();
            this.Load();
            this.ReviseCurve();
        }
        /// <summary>
        /// Appends to Curves without clearing it. AD falls as Value rises (57564 at 0 down to 1660
        /// at 704), which is the descending order the E lookup scans for.
        /// </summary>
        void SetDefault()
        {
            CorrectWay = CurveCorrectWay.OnePointIsScale;
            Flag = CurveType.E;
            this.Curves.Add(new CurveCell { AD = 57564, Value = 0 });
            this.Curves.Add(new CurveCell { AD = 30850, Value = 88 });
            this.Curves.Add(new CurveCell { AD = 19000, Value = 176 });
            this.Curves.Add(new CurveCell { AD = 12528, Value = 264 });
            this.Curves.Add(new CurveCell { AD = 8409, Value = 352 });
            this.Curves.Add(new CurveCell { AD = 5650, Value = 440 });
            this.Curves.Add(new CurveCell { AD = 3779, Value = 528 });
            this.Curves.Add(new CurveCell { AD = 2513, Value = 616 });
            this.Curves.Add(new CurveCell { AD = 1660, Value = 704 });
        }

        #endregion



        #region ICurveService


        /// <summary>
        /// Order matters: the pairs are cleared first, so ReviseCurve resets RevisedAD to AD before
        /// listeners are told and the file is written.
        /// </summary>
        public void Apply()
        {
            this.ClearExChange();
            this.ReviseCurve();
            ActiveEvent?.Invoke(this);
            this.Save();
        }

        /// <summary>
        /// With fewer than two points left, AD2Value returns -1 until points are added again.
        /// </summary>
        public void Clear()
        {
            Curves.Clear();
            this.ClearExChange();
        }




        /// <summary>
        /// Rebuilds the pairs from the input. It skips any pair with either AD at or below 10, and
        /// for a repeated OrgAD the first one wins. It then sorts by OrgAD descending, so
        /// ReviseCurve's two-pair branch sees the largest OrgAD first. The new pairs act only when
        /// ReviseCurve runs.
        /// </summary>
        public void ModifyExChange(List<ExChange> list)
        {
            this.RevisingCurves.Clear();

            for (int i = 0; i < list.Count(); ++i)
            {
                if (list[i].OrgAD <= 10 || list[i].CurrAD <= 10)
                    continue;

                var ret = from rc in RevisingCurves
                          where rc.OrgAD == list[i].OrgAD
                          select rc;

                if (ret.Count() > 0)
                    continue;

                RevisingCurves.Add(list[i]);
            }

            RevisingCurves = Enumerable.OrderByDescending(RevisingCurves, c => c.OrgAD).ToList();
        }
        public void ClearExChange()
        {
            RevisingCurves.Clear();
        }


        /// <summary>
        /// Accepts any AD of 3 or more, a lower bound than the 10 that ModifyExChange applies.
        /// </summary>
        public static bool CheckRevisingPointValid(int ad)
        {
            if (ad < 3)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns false when there are no pairs and only copies AD; it returns true when a
        /// correction was applied.
        /// </summary>
        public bool ReviseCurve()
        {
            if (RevisingCurves.Count < 1)
            {
                foreach (var c in Curves)
                    c.RevisedAD = c.AD;
                return false;
            }
            else if (RevisingCurves.Count == 1)
            {
                switch (this.CorrectWay)
                {
                    case CurveCorrectWay.OnePointIsScale:
                        {
                            // Example: OrgAD 20000 and CurrAD 21000 give a scale of 1.05, so AD
                            // 30850 becomes 32392 after the int cast truncates.
                            double scale = (double)RevisingCurves[0].CurrAD / RevisingCurves[0].OrgAD;
                            foreach (var c in Curves)
                                c.RevisedAD = (int)(c.AD * scale);
                        }

                        break;
                    case CurveCorrectWay.OnePointIsOffset:
                    default:
                        {
                            // Example: OrgAD 20000 and CurrAD 20500 give an offset of +500, added
                            // to every point.
                            int offset = RevisingCurves[0].CurrAD - RevisingCurves[0].OrgAD;
                            foreach (var c in Curves)
                                c.RevisedAD = c.AD + offset;
                        }

                        break;
                }

                return true;
            }
            else
            {
                // Only the first two pairs are used. The ratio k varies linearly with AD: it is
                // ka0 at a, kb1 at b, and extrapolated outside them. Example: a=30000 with
                // ka0=1.05 and b=10000 with kb1=1.0 give, for AD 20000, k = 1.05 -
                // 10000*0.05/20000 = 1.025, so RevisedAD is 20500. The duplicate filter in
                // ModifyExChange keeps a and b distinct.
                int a = this.RevisingCurves[0].OrgAD;
                int b = this.RevisingCurves[1].OrgAD;
                double ka0 = (double)RevisingCurves[0].CurrAD / a;
                double kb1 = (double)RevisingCurves[1].CurrAD / b;
                for (int i = 0; i < Curves.Count; i++)
                {
                    double k = ka0 - (a - Curves[i].AD) * (ka0 - kb1) / (a - b);
                    Curves[i].RevisedAD = (int)(Curves[i].AD * k);
                }

                return true;
            }
        }

        // KLn(V0/V1) * 100% / (dV1 - dV0) + d0 = 原始温度                     
        private int AD2Value_E(int ad, AD2ValueFlag flag)
        {
            // Returns -1 for a curve with fewer than two points or a negative reading. Zero is raised
            // to 1 to keep the logarithm finite.
            if (Curves.Count < 2)
                return -1;


            if (ad < 0)
                return -1;
            if (ad == 0)
                ad = 1;


            // Picks the first point whose AD is at or below the reading, which assumes the table
            // is ordered by descending AD.
            int i;
            if (flag == AD2ValueFlag.NoRevised)
            {
                for (i = 0; i < Curves.Count; i++)
                {
                    if (ad >= Curves[i].AD)
                        break;
                }
            }
            else
            {
                for (i = 0; i < Curves.Count; i++)
                {
                    if (ad >= Curves[i].RevisedAD)
                        break;
                }
            }


            // Clamping keeps i-1 and i a valid pair, so readings above the first AD or below the
            // last AD extrapolate from the end segments.
            if (i >= Curves.Count)
                i = Curves.Count - 1;
            if (i == 0)
                i = 1;

            int value;

            if (flag == AD2ValueFlag.NoRevised)
            {
                // u is the log ratio per 100 value units across the segment, so the result lies on
                // a straight line in ln(AD). Example with the default table and ad=24000: the
                // segment is 30850→19000 (88→176), and the value is 88 +
                // 88*ln(30850/24000)/ln(30850/19000) ≈ 133.
                double u = Math.Log((double)Curves[i - 1].AD / Curves[i].AD, Math.E) * 100
                    / (Curves[i].Value - Curves[i - 1].Value);

                value = (int)(Math.Log((double)Curves[i - 1].AD / ad, Math.E) * 100
                        / u + Curves[i - 1].Value);
            }
            else
            {
                // The same formula applied to RevisedAD, so a correction shifts where each Value
                // is reached.
                double u = Math.Log((double)Curves[i - 1].RevisedAD / Curves[i].RevisedAD, Math.E) * 100
                          / (Curves[i].Value - Curves[i - 1].Value);

                value = (int)(Math.Log((double)Curves[i - 1].RevisedAD / ad, Math.E) * 100
                        / u + Curves[i - 1].Value);
            }

            return value;
        }


        // Y = A * X + B
        private int AD2Value_Line(int ad, AD2ValueFlag flag)
        {
            if (Curves.Count < 2)
                return -1;

            if (ad < 0)
                return -1;
            if (ad == 0)
                ad = 1;


            int i;
            // The scan direction comes from the first two points: descending AD looks for the
            // first AD at or below the reading, and ascending AD looks for the first at or above
            // it.
            bool IsAIncrement = true;
            if (Curves[0].AD < Curves[1].AD)
                IsAIncrement = false;

            if (flag == AD2ValueFlag.NoRevised)
            {
                if (IsAIncrement)
                {
                    for (i = 0; i < Curves.Count; i++)
                    {
                        if (ad >= Curves[i].AD)
                            break;
                    }
                }
                else
                {
                    for (i = 0; i < Curves.Count; i++)
                    {
                        if (ad <= Curves[i].AD)
                            break;
                    }
                }

                if (i >= Curves.Count)
                    i = Curves.Count - 1;
                if (i == 0)
                    i = 1;

                // Line through points i-1 and i. Example with the default table and ad=24000: i=2,
                // a = 88/(19000-30850) ≈ -0.007426, b ≈ 317.10, and the value is 138 after
                // truncation.
                double dx = Curves[i].AD - Curves[i - 1].AD;
                double dy = Curves[i].Value - Curves[i - 1].Value;
                double a = dy / dx;
                double b = Curves[i - 1].Value - Curves[i - 1].AD * a;

                int value = (int)(ad * a + b);

                return value;
            }
            else
            {
                if (IsAIncrement)
                {
                    for (i = 0; i < Curves.Count; i++)
                    {
                        if (ad >= Curves[i].RevisedAD)
                            break;
                    }
                }
                else
                {
                    for (i = 0; i < Curves.Count; i++)
                    {
                        if (ad <= Curves[i].RevisedAD)
                            break;
                    }
                }

                if (i >= Curves.Count)
                    i = Curves.Count - 1;
                if (i == 0)
                    i = 1;

                // IsAIncrement is still taken from AD, not RevisedAD, for this branch.
                double dx = Curves[i].RevisedAD - Curves[i - 1].RevisedAD;
                double dy = Curves[i].Value - Curves[i - 1].Value;
                double a = dy / dx;
                double b = Curves[i - 1].Value - Curves[i - 1].RevisedAD * a;

                int value = (int)(ad * a + b);

                return value;
            }
        }
        /// <summary>
        /// Any Flag other than Line uses the logarithmic interpolation.
        /// </summary>
        public int AD2Value(int ad, AD2ValueFlag flag)
        {

            switch (Flag)
            {
                case CurveType.Line:
                    return AD2Value_Line(ad, flag);

                case CurveType.E:
                default:
                    return AD2Value_E(ad, flag);
            }
        }

        #endregion


        #region 持久化

        /// <summary>
        /// Returns the helper's result. It does not recompute RevisedAD; the constructor calls
        /// ReviseCurve after it. Sorting by Value gives the descending AD order that the E lookup
        /// expects for tables like the default one.
        /// </summary>
        public bool Load()
        {
            var r = Misc.SaveToXmlHepler.Load(param_path, this);
            this.RevisingCurves.Clear();
            Curves = Enumerable.OrderBy(Curves, c => c.Value).ToList();
            return r;
        }


        
        public void Save()
        {
            Misc.SaveToXmlHepler.Save(param_path, this);
        }


        /// <summary>
        /// Only these three settings are written, and the correction pairs are not among them.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] { nameof(CorrectWay), nameof(Flag), nameof(Curves) };
        }

        #endregion
    }
}
