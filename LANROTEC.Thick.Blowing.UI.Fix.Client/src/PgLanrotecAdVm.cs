/*
 * View model for the settings page of the AD service. Init binds nine settings by name to an
 * ILanrotecADService, and the page then edits them locally. ApplyCmd first asks for the password
 * of the LanrotecAd scope. If that succeeds, it writes all nine values back to the service, calls
 * its Apply and shows a two-second success tip. No value is range-checked here, so the limits come
 * only from the property types.
 */
using BriveNia;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using LANROTEC.ControlLibrary;
using GalaSoft.MvvmLight.Command;
using Misc;
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Data;
using LANROTEC.Thick.Base.UI;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    public class PgLanrotecAdVm : INotifyPropertyChanged
    {
        public bool HasCRC { get; set; }
        /// <summary>
        /// Apply passes this object to the service by reference, not as a copy.
        /// </summary>
        public IPEndPoint EP { get; set; }
        public int PosOfGrid { get; set; }
        public MOTORTYPE MotorType { get; set; }
        public ushort Ratio01 { get; set; }
        public ushort Ratio02 { get; set; }
        /// <summary>
        /// This is a signed 16-bit value, so offsets run from -32768 to 32767, whereas JogVelocity
        /// below is unsigned 32-bit and cannot be negative.
        /// </summary>
        public Int16 PosOffset { get; set; }
        public UInt32 JogVelocity { get; set; }
        public Int32 GridSmooth { get; set; }


        public RelayCommand ApplyCmd { get; }

        public PgLanrotecAdVm()
        {
            ApplyCmd = new RelayCommand(Apply, false);
        }

        private ILanrotecADService lanrotecAdService;
        public void Init(ILanrotecADService lanrotecAdService)
        {
            this.lanrotecAdService = lanrotecAdService;

            
            // Each binding uses the same property name on the service and here, so both sides must
            // keep identical names. Init must run before ApplyCmd executes, because Apply uses
            // lanrotecAdService.
            Misc.BindingOperations.SetBinding(lanrotecAdService, nameof(HasCRC), this, nameof(HasCRC));
            Misc.BindingOperations.SetBinding(lanrotecAdService, nameof(EP), this, nameof(EP));
            Misc.BindingOperations.SetBinding(lanrotecAdService, nameof(PosOfGrid), this, nameof(PosOfGrid));
            Misc.BindingOperations.SetBinding(lanrotecAdService, nameof(MotorType), this, nameof(MotorType));
            Misc.BindingOperations.SetBinding(lanrotecAdService, nameof(Ratio01), this, nameof(Ratio01));
            Misc.BindingOperations.SetBinding(lanrotecAdService, nameof(Ratio02), this, nameof(Ratio02));
            Misc.BindingOperations.SetBinding(lanrotecAdService, nameof(PosOffset), this, nameof(PosOffset));
            Misc.BindingOperations.SetBinding(lanrotecAdService, nameof(JogVelocity), this, nameof(JogVelocity));
            Misc.BindingOperations.SetBinding(lanrotecAdService, nameof(GridSmooth), this, nameof(GridSmooth));
        }
        private void Apply()
        {            
            // If authorization fails, nothing is written and the service keeps its previous
            // values.
            if (!WdPassword.Authorize("LanrotecAd"))
                return;
            // All nine fields are assigned before the single Apply call, so the service receives
            // them as one set. Adding a setting needs both a binding in Init and an assignment
            // here.
            lanrotecAdService.HasCRC = HasCRC;
            lanrotecAdService.EP = EP;
            lanrotecAdService.PosOfGrid = PosOfGrid;
            lanrotecAdService.MotorType = MotorType;
            lanrotecAdService.Ratio01 = Ratio01;
            lanrotecAdService.Ratio02 = Ratio02;
            lanrotecAdService.PosOffset = PosOffset;
            lanrotecAdService.JogVelocity = JogVelocity;
            lanrotecAdService.GridSmooth = GridSmooth;

            lanrotecAdService.Apply();

            // The tip appears only after Apply returns, so if Apply throws, no tip is shown.
            Window_Tip.Show("应用成功",null, TimeSpan.FromSeconds(2));
        }


        public event PropertyChangedEventHandler PropertyChanged;
    }
}
