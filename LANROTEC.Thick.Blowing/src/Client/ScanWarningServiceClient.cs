/*
 * Client-side implementation of IScanWarningService. Its three settings are kept in local fields
 * with change notification, and Apply is forwarded by name to the inherited Call.
 */
using LANROTEC.Thick.Blowing.IService;
using FObjBase;
using FObjBase.Reflect;
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Linq;

namespace LANROTEC.Thick.Blowing.Client
{
    public class ScanWarningServiceClient : Reflect_SeviceClient, IScanWarningService
    {
        /// <summary>
        /// Returns IScanWarningService as the contract type that the base class asks for through
        /// this override.
        /// </summary>
        protected override Type InterfaceType => typeof(IScanWarningService);
        #region INotifyPropertyChanged///////////////////

        bool _Enable;
        public bool Enable
        {
            get { return _Enable; }
            set
            {
                if (_Enable == value)
                    return;
                _Enable = value;
                NotifyPropertyChanged(nameof(Enable));
            }
        }

        bool _IsAutoTarget;
        public bool IsAutoTarget
        {
            get { return _IsAutoTarget; }
            set
            {
                if (_IsAutoTarget == value)
                    return;
                _IsAutoTarget = value;
                NotifyPropertyChanged(nameof(IsAutoTarget));
            }
        }

        int _AlarmCnt_Tolerance;
        public int AlarmCnt_Tolerance
        {
            get { return _AlarmCnt_Tolerance; }
            set
            {
                // An unchanged count returns early; any int, including zero or a negative value,
                // is stored as given with no range check.
                if (_AlarmCnt_Tolerance == value)
                    return;
                _AlarmCnt_Tolerance = value;
                NotifyPropertyChanged(nameof(AlarmCnt_Tolerance));
            }
        }
        #endregion
        #region methods start from here
        public ScanWarningServiceClient(uint serviceId)
            : base(serviceId)
        {
        }

        public ScanWarningServiceClient(uint serviceId, string connName)
            : base(serviceId, connName)
        {
        }

        public void Apply()
        {
            // Sends only the method name with no callback; the three settings above are not passed
            // to it as arguments.
            Call(nameof(Apply));
        }
        #endregion
    }
}
