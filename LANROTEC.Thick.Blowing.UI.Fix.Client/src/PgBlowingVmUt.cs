/*
 * Declares only a loading flag and the sign-list and bolt-map collections that PgBlowingVm also
 * exposes, without any services or commands that would fill them.
 */
using LANROTEC.Thick.Blowing.IService;
using System.Collections.ObjectModel;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// 对齐调整界面的Viewmodel
    /// </summary>
    class PgBlowingVmUt : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public bool IsBufListLoading { get; set; }

        public ObservableCollection<SignData> SignList { get; } = new ObservableCollection<SignData>();
        public ObservableCollection<BoltMapCell> BoltMap { get; } = new ObservableCollection<BoltMapCell>();
    }
}
