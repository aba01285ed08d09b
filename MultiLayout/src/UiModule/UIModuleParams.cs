/*
 * Holds a list of module parameters that persists itself as JSON at FilePath: Load fills this
 * object in place, and Save writes it back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MultiLayout.UiModule
{
    public abstract class UIModuleParams<T> : INotifyPropertyChanged where T : UIModuleParam
    {
        [JsonIgnore]
        public string FilePath;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<T> _Items = new List<T>();
        public List<T> Items
        {
            get { return _Items; }
            set
            {
                if (Equals(_Items, value)) return;
                _Items = value;
                NotifyPropertyChanged(nameof(Items));
            }
        }
        /// <summary>
        /// Drops parameters whose ID is not in IDs and saves only when something was removed; for
        /// example, items 1, 2, 3 with IDs [1, 3] remove 2 and save.
        /// </summary>
        public virtual void MatchParam(int[] IDs)
        {
            int cnt = Items.RemoveAll(x => !IDs.Contains(x.ID));
            if (cnt > 0)
                Save();
        }

        public virtual bool Save()
        {
            try
            {
                // FilePath carries JsonIgnore, so the path is not written into the file; any
                // failure returns false instead of throwing.
                var jsonText = JsonConvert.SerializeObject(this);
                File.WriteAllText(FilePath, jsonText);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public virtual bool Load()
        {
            try
            {
                var jsonText = File.ReadAllText(FilePath);
                // Replace makes the deserializer assign a new Items list through the setter
                // instead of appending to the old one, so reloading does not duplicate items.
                JsonConvert.PopulateObject(jsonText, this, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                return true;
            }
            catch
            {
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
