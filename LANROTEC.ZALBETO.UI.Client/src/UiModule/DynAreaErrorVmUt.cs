/*
 * Holds only an error flag and text named as in DynAreaErrorVm, with no services, timer or command
 * behind them.
 */
using LANROTEC.OBJComponents.Common;
using GalaSoft.MvvmLight.Command;
using Misc;
using System.ComponentModel;

namespace LANROTEC.ZALBETO.UI.Client.UiModule
{
    public class DynAreaErrorVmUt : INotifyPropertyChanged
    {
        public bool IsError { get; set; }
        public string Error { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
