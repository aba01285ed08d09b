/*
 * Holds editable copies of heat-control settings taken from three injected services (heat cell,
 * feedback and heat buffer), validates them and writes them back. Unity calls Init after
 * construction; it stores the services and binds each service property to the property of the same
 * name here, so the page starts from the services' current values. Apply checks a password and the
 * heat-effect curve, copies every value into its service, and then calls Apply on the heat cell,
 * heat buffer and feedback, in that order. The commands use the services and the container, so
 * Init must have run before any command executes.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Base.UI;
using GalaSoft.MvvmLight.Command;
using MultiLayout;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using Unity;

namespace LANROTEC.ZALBETO.UI.Client
{
    public class PgSetupVm:INotifyPropertyChanged
    {
        #region Property
        /// <summary>
        /// Each backing field is hidden from the debugger's variable view, so only the public
        /// property is shown. Every setter below returns early on an equal value, so
        /// PropertyChanged fires only when the value really changes.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double thresholdHeatSigma;
        public double ThresholdHeatSigma
        {
            get { return thresholdHeatSigma; }
            set
            {
                // This is an exact double comparison, so a value that differs only by rounding,
                // such as 0.1+0.2 against 0.3, still counts as a change and raises the event.
                if (thresholdHeatSigma == value)
                {
                    return;
                }
                thresholdHeatSigma = value;
                OnPropertyChanged(nameof(ThresholdHeatSigma));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int step;
        public int Step
        {
            get { return step; }
            set
            {
                if (step == value)
                {
                    return;
                }
                step = value;
                OnPropertyChanged(nameof(Step));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int delay;
        public int Delay
        {
            get { return delay; }
            set
            {
                if (delay == value)
                {
                    return;
                }
                delay = value;
                OnPropertyChanged(nameof(Delay));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int thresholdSigmaMax;
        public int ThresholdSigmaMax
        {
            get { return thresholdSigmaMax; }
            set
            {
                if (thresholdSigmaMax == value)
                {
                    return;
                }
                thresholdSigmaMax = value;
                OnPropertyChanged(nameof(ThresholdSigmaMax));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int searchAngleRange;
        public int SearchAngleRange
        {
            get { return searchAngleRange; }
            set
            {
                if (searchAngleRange == value)
                {
                    return;
                }
                searchAngleRange = value;
                OnPropertyChanged(nameof(SearchAngleRange));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int stableRange;
        public int StableRange
        {
            get { return stableRange; }
            set
            {
                if (stableRange == value)
                {
                    return;
                }
                stableRange = value;
                OnPropertyChanged(nameof(StableRange));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int[] heatEffectCurve;
        public int[] HeatEffectCurve
        {
            get { return heatEffectCurve; }
            set
            {
                // For arrays Object.Equals compares references. Assigning a new array with the
                // same contents still raises PropertyChanged, while changing elements of the
                // current array in place raises nothing.
                if (Object.Equals(heatEffectCurve, value))
                {
                    return;
                }
                heatEffectCurve = value;
                OnPropertyChanged(nameof(HeatEffectCurve));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int ctrlLine;
        public int CtrlLine
        {
            get { return ctrlLine; }
            set
            {
                if (ctrlLine == value)
                {
                    return;
                }
                ctrlLine = value;
                OnPropertyChanged(nameof(CtrlLine));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double kp;
        public double Kp
        {
            get { return kp; }
            set
            {
                if (kp == value)
                {
                    return;
                }
                kp = value;
                OnPropertyChanged(nameof(Kp));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isAutoONo;
        public bool IsAutoONo
        {
            get { return isAutoONo; }
            set
            {
                if (isAutoONo == value)
                {
                    return;
                }
                isAutoONo = value;
                OnPropertyChanged(nameof(IsAutoONo));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double thresholdR;
        public double ThresholdR
        {
            get { return thresholdR; }
            set
            {
                if (thresholdR == value)
                {
                    return;
                }
                thresholdR = value;
                OnPropertyChanged(nameof(ThresholdR));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int thresholdMaxMin;
        public int ThresholdMaxMin
        {
            get { return thresholdMaxMin; }
            set
            {
                if (thresholdMaxMin == value)
                {
                    return;
                }
                thresholdMaxMin = value;
                OnPropertyChanged(nameof(ThresholdMaxMin));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int maxHeat;
        public int MaxHeat
        {
            get { return maxHeat; }
            set
            {
                if (maxHeat == value)
                {
                    return;
                }
                maxHeat = value;
                OnPropertyChanged(nameof(MaxHeat));
            }
        }
        #endregion
        public RelayCommand SmoothCmd { get; }
        public RelayCommand ApplyCmd { get; }
        public RelayCommand BestImageCmd { get; }
        public RelayCommand AutoONoImageCmd { get; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IService.IFeedbackHeatService feedback;
        public IService.IFeedbackHeatService Feedback
        {
            get { return feedback; }
            private set
            {
                if (Object.Equals(feedback, value))
                {
                    return;
                }
                feedback = value;
                OnPropertyChanged(nameof(Feedback));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IService.IHeatBufService heatBuf;
        public IService.IHeatBufService HeatBuf
        {
            get { return heatBuf; }
            private set
            {
                if (Object.Equals(heatBuf, value))
                {
                    return;
                }
                heatBuf = value;
                OnPropertyChanged(nameof(HeatBuf));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IService.IHeatCellService heatCell;
        public IService.IHeatCellService HeatCell
        {
            get { return heatCell; }
            private set
            {
                if (Object.Equals(heatCell, value))
                {
                    return;
                }
                heatCell = value;
                OnPropertyChanged(nameof(HeatCell));
            }
        }
        /// <summary>
        /// Set in Init and used only to resolve the analysis page for the two image commands.
        /// </summary>
        IUnityContainer container;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The commands are created here, but their bodies dereference HeatCell, HeatBuf and
        /// container, which stay null until Init runs.
        /// </summary>
        public PgSetupVm()
        {
            // Smooth pushes only the sigma value and runs at once. Unlike Apply, it asks for no
            // password and does no validation.
            SmoothCmd = new RelayCommand(() =>
            {
                HeatCell.ThresholdHeatSigma = ThresholdHeatSigma;
                HeatCell.Smooth();
            });
            ApplyCmd = new RelayCommand(Apply);
            BestImageCmd = new RelayCommand(BestImage);
            AutoONoImageCmd = new RelayCommand(AutoONoImage);
        }
        /// <summary>
        /// Unity calls this injection method after it constructs the instance through the
        /// container, passing in the resolved services.
        /// </summary>
        [Unity.InjectionMethod]
        public void Init(IUnityContainer container,IService.IFeedbackHeatService feedback, IService.IHeatBufService heatBuf, IService.IHeatCellService heatCell)
        {
            this.container = container;
            Feedback = feedback;
            HeatBuf = heatBuf;
            HeatCell = heatCell;
            // Each binding uses the view-model property's own name as the service property name,
            // so renaming a property on either side breaks the pairing.
            Misc.BindingOperations.SetBinding(HeatCell, nameof(ThresholdHeatSigma), this, nameof(ThresholdHeatSigma));
            Misc.BindingOperations.SetBinding(HeatCell, nameof(CtrlLine), this, nameof(CtrlLine));
            Misc.BindingOperations.SetBinding(HeatCell, nameof(Kp), this, nameof(Kp));
            Misc.BindingOperations.SetBinding(HeatCell, nameof(MaxHeat), this, nameof(MaxHeat));
            Misc.BindingOperations.SetBinding(HeatCell, nameof(IsAutoONo), this, nameof(IsAutoONo));

            Misc.BindingOperations.SetBinding(Feedback, nameof(Step), this, nameof(Step));
            Misc.BindingOperations.SetBinding(Feedback, nameof(Delay), this, nameof(Delay));

            Misc.BindingOperations.SetBinding(HeatBuf, nameof(ThresholdSigmaMax), this, nameof(ThresholdSigmaMax));
            Misc.BindingOperations.SetBinding(HeatBuf, nameof(StableRange), this, nameof(StableRange));
            // The curve is bound through a callback instead of by name, so the service's array can
            // be cloned. An int[] clone is an independent copy, so edits made on this page do not
            // touch the service's array before Apply. A null curve stays null.
            Misc.BindingOperations.SetBinding(HeatBuf, nameof(HeatBuf.HeatEffectCurve), () =>
            {
                if (HeatBuf.HeatEffectCurve != null)
                {
                    HeatEffectCurve = (int[])HeatBuf.HeatEffectCurve.Clone();
                }
                else
                {
                    HeatEffectCurve = null;
                }
            });
            Misc.BindingOperations.SetBinding(HeatBuf, nameof(ThresholdR), this, nameof(ThresholdR));
            Misc.BindingOperations.SetBinding(HeatBuf, nameof(ThresholdMaxMin), this, nameof(ThresholdMaxMin));
            Misc.BindingOperations.SetBinding(HeatBuf, nameof(SearchAngleRange), this, nameof(SearchAngleRange));
        }

        /// <summary>
        /// Accepts a curve only if it is non-empty, has odd length, is mirror-symmetric and never
        /// falls between the start and the middle element. On any failure it shows a two-second
        /// warning and returns false.
        /// </summary>
        bool CheckValid_HeatEffectCurve()
        {
            var curve = HeatEffectCurve;
            if (curve == null|| curve.Count()==0)
            {
                Window_WarningTip.Show("参数异常", "加热效果为空", TimeSpan.FromSeconds(2));
                return false;
            }
            int len =curve.Count();
            // Integer division drops the remainder, so this is true only for even lengths: 4/2*2
            // == 4 is rejected, while 5/2*2 == 4 != 5 passes.
            if (len / 2 * 2 == len)
            {
                Window_WarningTip.Show("参数异常", "加热效果格式出错，应该如2,5,8,5,2", TimeSpan.FromSeconds(2));
                return false;
            }
            // Trace for 2,5,8,5,2: at i=0 it compares 2 with 2 and checks 2<=5; at i=1 it compares
            // 5 with 5 and checks 5<=8; it passes. For 8,5,2,5,8 the curve is symmetric, but 8>5
            // fails. A single-element curve skips the loop and passes.
            for (int i = 0; i < curve.Count() / 2; i++)
            {
                int idxA = i;
                int idxB = curve.Count() - 1-idxA;
                if (curve[idxA] !=curve[idxB])
                {
                    Window_WarningTip.Show("参数异常", "加热效果格式出错，应该如2,5,8,5,2", TimeSpan.FromSeconds(2));
                    return false;
                }
                // Because i < len/2, idxC reaches at most the middle index, so it stays in bounds.
                // Together with the symmetry check, this makes the middle element the peak.
                int idxC = idxA + 1;
                if (curve[idxA] > curve[idxC])
                {
                    Window_WarningTip.Show("参数异常", "加热效果格式出错，应该如2,5,8,5,2", TimeSpan.FromSeconds(2));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The curve is the only value checked; all the other parameters are written to the
        /// services as entered.
        /// </summary>
        bool CheckValid()
        {
            if (!CheckValid_HeatEffectCurve()) return false;
            return true;
        }
        void Apply()
        {
            // Returns quietly when authorization fails, before validation, so no warning about the
            // curve is shown in that case.
            if (!WdPassword.Authorize("AirRing"))
            {
                return;
            }
            if (!CheckValid()) return;
            // Every value is written to its service before any service's Apply is called.
            HeatCell.ThresholdHeatSigma = ThresholdHeatSigma;
            HeatCell.CtrlLine = CtrlLine;
            HeatCell.Kp = Kp;
            HeatCell.MaxHeat = MaxHeat;
            HeatCell.IsAutoONo = IsAutoONo;

            Feedback.Step = Step;
            Feedback.Delay = Delay;

            HeatBuf.ThresholdSigmaMax = ThresholdSigmaMax;
            HeatBuf.StableRange = StableRange;
            // The service receives the array reference held here.
            HeatBuf.HeatEffectCurve = HeatEffectCurve;
            HeatBuf.ThresholdR = ThresholdR;
            HeatBuf.ThresholdMaxMin = ThresholdMaxMin;
            HeatBuf.SearchAngleRange = SearchAngleRange;

            // Services are applied in the order heat cell, heat buffer, feedback, and then the
            // success tip is shown.
            HeatCell.Apply();
            HeatBuf.Apply();
            Feedback.Apply();

            Window_Tip.Show("参数设置", "成功", TimeSpan.FromSeconds(2));
        }

        void AutoONoImage()
        {
            // The page is resolved through the container, handed the heat cell's two auto ids, and
            // then navigated to.
            var win = container.Resolve<PgHeatAnalyse>();
            win.SetNumber(HeatCell.AutoONoId0, HeatCell.AutoONoId1);
            LanrotecLayoutManager.NavigationService.Navigate(win);
        }

        void BestImage()
        {
            var win = container.Resolve<PgHeatAnalyse>();
            // Ids are passed only when MaxR is positive; otherwise the page is shown without
            // SetNumber being called.
            if (HeatBuf.MaxR > 0)
            {
                win.SetNumber(HeatBuf.MaxR_Id0,HeatBuf.MaxR_Id1);
            }
            LanrotecLayoutManager.NavigationService.Navigate(win);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional call makes raising the event a no-op when nothing is
            // subscribed.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
