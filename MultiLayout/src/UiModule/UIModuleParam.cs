/*
 * Base class for a component's parameters, keyed by the component ID. The ID setter raises
 * PropertyChanged only when the value changes, and CallerMemberName supplies "ID" as the property
 * name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MultiLayout.UiModule
{
    /// <summary>
    /// 一个元器件的参数, 以元器件的 ID 区分
    /// </summary>
    public class UIModuleParam : INotifyPropertyChanged
    {
        int _ID;
        public int ID { get => _ID; set { if (_ID == value) return; _ID = value; OnPropertyChanged(); } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
