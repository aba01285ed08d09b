/*
 * Holds a progress count and its upper bound for data binding, raising PropertyChanged only when
 * either value actually changes; the bound starts at 100 and the two values are never checked
 * against each other.
 */
using System.ComponentModel;
namespace MultiLayout
{
    public class LoadingProgress : INotifyPropertyChanged
    {
        int _Progress;
        public int Progress { get => _Progress; set { if (_Progress == value) return; _Progress = value; OnPropertyChanged(nameof(Progress)); } }
        int _MaxValue = 100;
        public int MaxValue { get => _MaxValue; set { if (_MaxValue == value) return; _MaxValue = value; OnPropertyChanged(nameof(MaxValue)); } }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
