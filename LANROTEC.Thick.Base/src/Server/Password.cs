/*
 * Persists two lists, password entries and UI level entries, to a JSON file. The path-taking
 * constructor loads them, and Apply writes them back and announces both lists as changed. Opt-in
 * member serialization limits the JSON to the two JsonProperty members. Both load and save swallow
 * every exception.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace LANROTEC.Thick.Base.Server {
    [JsonObject(MemberSerialization.OptIn)]
    public class Password : IService.IPasswordService,INotifyPropertyChanged {
        [JsonProperty]
        public List<Common.PasswordCell> PWs { get => pws;
            // Equals compares list references here, so adding to or removing from the existing
            // list raises nothing; Apply reports both names for that case.
            set { if (Equals(pws,value)) return; pws = value; NotifyPropertyChanged("PWs"); } }
        [JsonProperty]
        public List<Common.UiLvCell> UiLvs { get => uiLvs; 
            set { if (Equals(uiLvs, value)) return; uiLvs = value; NotifyPropertyChanged("UiLvs"); } }

        List<Common.PasswordCell> pws = new List< Common.PasswordCell>();
        List<Common.UiLvCell> uiLvs =new List<Common.UiLvCell>();
        string param_path = "password.json";

        public Password() {
        }
        public Password(string param_path) {
            if (!string.IsNullOrEmpty(param_path)) this.param_path = param_path;
            Load();
        }

        public void Apply() {
            Save();
            NotifyPropertyChanged("PWs");
            NotifyPropertyChanged("UiLvs");
        }

        void Save() {
            string s = JsonConvert.SerializeObject(this);
            try {
                System.IO.File.WriteAllText(param_path, s);
            } catch {

            }
        }
        /// <summary>
        /// Leaves the lists empty when the file is missing or cannot be parsed.
        /// </summary>
        void Load() {
            if (!System.IO.File.Exists(param_path)) {
                return;
            }
            try {
                string s = System.IO.File.ReadAllText(param_path);
                JsonConvert.PopulateObject(s, this);
            } catch {

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname) {
            if (PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
    }
}
