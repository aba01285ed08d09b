/*
 * Holds a placed component's type and service container name, raising PropertyChanged when either
 * changes so bindings refresh; ID and the button reference are plain fields with no notification.
 */
using LANROTEC.ControlLibrary;
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace MultiLayout.MainEdit
{
    public class MeLanrotecComponent : INotifyPropertyChanged
    {
        public int ID = 0;

        public MeComponentType Type { get => component_type; set { 
                // MeComponentType does not override Equals, so this compares references and
                // reassigning the same instance raises no event.
                if (Equals(component_type, value)) return;
                component_type = value;
                OnPropertyChanged(nameof(Type));
            } }
        MeComponentType component_type;

        public string ServiceContainerName { get => servicename; set {
                if (string.Equals(servicename, value)) return;
                servicename = value;
                OnPropertyChanged(nameof(ServiceContainerName));
            } }
        private string servicename;


        public Button mButton;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
