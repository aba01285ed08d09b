/*
 * A bindable password and level pair whose setters raise PropertyChanged only when the value
 * really changes.
 */
using System;
using System.ComponentModel;

namespace LANROTEC.Thick.Base.Common
{
    public class PasswordCell : INotifyPropertyChanged
    {
        private string password;

        public string Password
        {
            get { return password; }
            set
            {
                // Ordinal comparison counts two nulls as equal and compares exact characters, so
                // assigning an identical string raises no event.
                if (string.Equals(password, value, StringComparison.Ordinal)) return;
                password = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Password"));
            }
        }

        private int level;

        public int Level
        {
            get { return level; }
            set
            {
                if (level == value) return;
                level = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Level"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }
}
