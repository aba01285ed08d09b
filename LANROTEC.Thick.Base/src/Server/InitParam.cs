/*
 * Holds the startup parameters as change-notifying properties. Each property starts from its field
 * default and can be overwritten from a JSON file. The path-taking constructor reads the file at
 * once through Load, which fills this instance in place, so each setter runs and raises
 * PropertyChanged only for values that differ. Apply writes the current public property values
 * back to the same path, and nothing is written unless Apply is called.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LANROTEC.Thick.Base.Server {
    /// <summary>
    /// Every setter returns early when the new value equals the stored one, so listeners hear only
    /// about real changes. Double and float properties are compared exactly.
    /// </summary>
    public class InitParam : IService.IInitParamService,INotifyPropertyChanged {
        public int PosLength { get => posLength; set{ if (posLength == value) return; posLength = value; NotifyPropertyChanged(); } }
        public int PosOfGrid { get => posOfGrid; set{ if (posOfGrid == value) return; posOfGrid = value; NotifyPropertyChanged(); } }
        public bool IsTimeGridAdvEnabled { get => isTimeGridAdvEnabled; set{ if (isTimeGridAdvEnabled == value) return; isTimeGridAdvEnabled = value; NotifyPropertyChanged(); } }
        public int ADLag { get => aDLag; set{ if (aDLag == value) return; aDLag = value; NotifyPropertyChanged(); } }
        public int AutoOrgInterval { get => autoOrgInterval; set{ if (autoOrgInterval == value) return; autoOrgInterval = value; NotifyPropertyChanged(); } }
        public Common.FilmVSRC FilmVSrc { get => filmVSrc; set{ if (filmVSrc == value) return; filmVSrc = value; NotifyPropertyChanged(); } }
        public int FilmVThreshold { get => filmVThreshold; set{ if (filmVThreshold == value) return; filmVThreshold = value; NotifyPropertyChanged(); } }
        public double Encoder2_mmpp { get => encoder2_mmpp; set{ if (encoder2_mmpp == value) return; encoder2_mmpp = value; NotifyPropertyChanged(); } }
        public float Encoder2_comp { get => encoder2_comp; set{ if (encoder2_comp == value) return; encoder2_comp = value; NotifyPropertyChanged(); } }
        public double MmOfR { get => mmOfR; set{ if (mmOfR == value) return; mmOfR = value; NotifyPropertyChanged(); } }
        public double Encoder1_mmpp { get => encoder1_mmpp; set{ if (encoder1_mmpp == value) return; encoder1_mmpp = value; NotifyPropertyChanged(); } }
        public double Speed1Scale { get => speed1Scale; set{ if (speed1Scale == value) return; speed1Scale = value; NotifyPropertyChanged(); } }
        public uint VScan { get => vScan; set{ if (vScan == value) return; vScan = value; NotifyPropertyChanged(); } }
        public uint VJOG { get => vJOG; set{ if (vJOG == value) return; vJOG = value; NotifyPropertyChanged(); } }
        public uint VAccuracy { get => vAccuracy; set{ if (vAccuracy == value) return; vAccuracy = value; NotifyPropertyChanged(); } }
        public uint SVelocity { get => sVelocity; set{ if (sVelocity == value) return; sVelocity = value; NotifyPropertyChanged(); } }
        public uint ATime { get => aTime; set{ if (aTime == value) return; aTime = value; NotifyPropertyChanged(); } }
        public uint DTime { get => dTime; set{ if (dTime == value) return; dTime = value; NotifyPropertyChanged(); } }
        public uint HVelocity1 { get => hVelocity1; set{ if (hVelocity1 == value) return; hVelocity1 = value; NotifyPropertyChanged(); } }
        public uint HVelocity2 { get => hVelocity2; set{ if (hVelocity2 == value) return; hVelocity2 = value; NotifyPropertyChanged(); } }
        public Common.DATAVALIDSRC DataValidSrc { get => dataValidSrc; set{ if (dataValidSrc == value) return; dataValidSrc = value; NotifyPropertyChanged(); } }
        public bool AutoF1F3 { get => autoF1F3; set{ if (autoF1F3 == value) return; autoF1F3 = value; NotifyPropertyChanged(); } }
        public int ReStartDelay { get => reStartDelay; set{ if (reStartDelay == value) return; reStartDelay = value; NotifyPropertyChanged(); } }
        public bool HasProfileSample { get => hasProfileSample; set{ if (hasProfileSample == value) return; hasProfileSample = value; NotifyPropertyChanged(); } }
        public bool HasHold { get => hasHold; set{ if (hasHold == value) return; hasHold = value; NotifyPropertyChanged(); } }
        public int DBKeepMonth { get => dBKeepMonth; set { if (dBKeepMonth == value) return; dBKeepMonth = value; NotifyPropertyChanged(); } }
        /// <summary>
        /// Static string.Equals accepts null on either side, so assigning null to a null path, or
        /// the same text again, raises no notification.
        /// </summary>
        public string DbPath { get => dbPath; set{ if (string.Equals(dbPath,value)) return; dbPath = value; NotifyPropertyChanged(); } }


        /// <summary>
        /// With these defaults, PosLength divided by PosOfGrid gives 8900 / 10 = 890, the same cell
        /// count Reject gets from its own PosLen and PosOfGrid defaults.
        /// </summary>
        int posLength = 8900;
        int posOfGrid = 10;
        bool isTimeGridAdvEnabled;
        int aDLag;
        int autoOrgInterval = 10;
        Common.FilmVSRC filmVSrc = Common.FilmVSRC.ROUND;
        int filmVThreshold = 5;
        double encoder2_mmpp = 0.1;
        float encoder2_comp = 1.0f;
        double mmOfR = 376.8;
        double encoder1_mmpp = 0.1;
        double speed1Scale = 1.0;
        uint vScan = 8000;
        uint vJOG = 5000;
        uint vAccuracy = 3000;
        uint sVelocity = 500;
        uint aTime = 200;
        uint dTime = 200;
        uint hVelocity1 = 5000;
        uint hVelocity2 = 1000;
        Common.DATAVALIDSRC dataValidSrc = Common.DATAVALIDSRC.VALID;
        bool autoF1F3;
        int reStartDelay = 5;
        bool hasProfileSample;
        bool hasHold = true;
        int dBKeepMonth = 6;
        string dbPath = @"D:\flydata\history.sqlite3";
        /// <summary>
        /// A relative file name, resolved against the process working directory. As a private field
        /// it is neither read from nor written to the JSON.
        /// </summary>
        string param_path = "initparam.json";

        /// <summary>
        /// Leaves every field at its default and does not touch the disk until Load or Apply is
        /// called.
        /// </summary>
        public InitParam() {
        }
        /// <summary>
        /// A null or empty argument keeps initparam.json. The result of Load is discarded, so a
        /// missing or unreadable file silently leaves the defaults.
        /// </summary>
        public InitParam(string param_path) {
            if (!string.IsNullOrEmpty(param_path)) this.param_path = param_path;
            Load();
        }

        /// <summary>
        /// Returns false when the file does not exist or when reading or parsing throws, and true
        /// otherwise. Properties absent from the JSON keep their current values, because
        /// PopulateObject assigns only the members it finds.
        /// </summary>
        public bool Load() {
            if (!System.IO.File.Exists(param_path)) {
                return false;
            }
            try {
                string s = System.IO.File.ReadAllText(param_path);
                JsonConvert.PopulateObject(s, this);
            } catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Serializes the public properties with Newtonsoft defaults. Unlike Load there is no try
        /// block, so an I/O error from WriteAllText reaches the caller of Apply.
        /// </summary>
        private void Save() {
            string s = JsonConvert.SerializeObject(this);
            System.IO.File.WriteAllText(param_path, s);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Apply() {
            Save();
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, which is why the setters above
        /// pass no argument.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
