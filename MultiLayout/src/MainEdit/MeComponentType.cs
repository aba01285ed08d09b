/*
 * Describes one kind of component offered for placement: a module, a background brush, header
 * text, a uniqueness flag and a use count, each raising PropertyChanged so WPF bindings follow
 * edits. IsEnable is computed rather than stored. It is false only when the type is unique and
 * already used at least once, so both the IsUnique and Count setters also announce IsEnable.
 */
using MultiLayout.UiModule;
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace MultiLayout.MainEdit
{
    public class MeComponentType : INotifyPropertyChanged
    {
        /// <summary>
        /// Equals compares references unless the module type overrides it, so assigning the same
        /// instance raises no event.
        /// </summary>
        public IUiModule2 Module { get => module; set {
                if (Equals(module, value)) return;
                module = value;
                OnPropertyChanged(nameof(Module));
            } }
        private IUiModule2 module;

        public Brush Background { get => background; set {
                if (Equals(background, value)) return;
                background = value;
                OnPropertyChanged(nameof(Background));
            } }
        private Brush background;

        public string Header { get => header; set {
                if (string.Equals(header, value)) return;
                header = value;
                OnPropertyChanged(nameof(Header));
            } }
        private string header;

        public bool IsUnique
        {
            get => isUnique;
            set
            {
                if (isUnique == value) return;
                isUnique = value;
                OnPropertyChanged(nameof(IsEnable));//也需要更新
                OnPropertyChanged(nameof(IsUnique));
                
            }
        }
        private bool isUnique;

        public bool IsEnable
        {
            get
            {
                // Example: with IsUnique true, raising Count from 0 to 1 makes this false, while a
                // non-unique type stays enabled at any Count.
                if (IsUnique && Count > 0)
                {
                    return false;
                }
                return true;
            }
        }

        public int Count { get => count; set {
                if (count == value) return;
                count = value;

                OnPropertyChanged(nameof(IsEnable));//Count的变化影响IsEnable的值变化
                OnPropertyChanged(nameof(Count));//为各派UserControl准备
            } }
        private int count;


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
