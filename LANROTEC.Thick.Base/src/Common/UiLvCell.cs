/*
 * A bindable row of UI name, description and level. Each setter stores the new value and raises
 * PropertyChanged with its own property name, but only when the value differs from the current
 * one.
 */
using System;
using System.ComponentModel;

namespace LANROTEC.Thick.Base.Common
{
    public class UiLvCell : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string uiName;

        public string UiName
        {
            get { return uiName; }
            set
            {
                // Ordinal equality treats null and null as equal and is case-sensitive, so only a
                // real text change notifies listeners.
                if (string.Equals(uiName, value, StringComparison.Ordinal)) return;
                uiName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("UiName"));
            }
        }

        private string description;

        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal)) return;
                description = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Description"));
            }
        }

        private int level;

        public int Level
        {
            get { return level; }
            set
            {
                // Assigning the same level returns early, so bound views are not refreshed
                // needlessly.
                if (level == value) return;
                level = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Level"));
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local keeps a concurrent unsubscribe from turning it null
            // between the check and the invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }
}
