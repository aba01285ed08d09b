/*
 * Holds one product profile (name, target, alarm, compensation, shift and two index ranges) and
 * stores it as XML through SaveToXmlHepler. The working profile lives in profile.xml, and each
 * save also writes a named copy under the profile directory, keyed by PName. GetList, Read and Del
 * act on those named copies. GetList and Read deliver results through the supplied callback, which
 * runs synchronously before they return. Read loads into a fresh Profile, so this instance is not
 * changed.
 */
using Misc;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace LANROTEC.Thick.Base.Server {
    public class Profile : IService.IProfileService,IService.IListParamService,INotifyPropertyChanged,ISaveToXml {
        public string PName {
            get{ return pname; }
            set{
                if (pname != value) {
                    pname = value;
                    NotifyPropertyChanged("PName");
                }
            }
        }

        public int Target {
            get{ return target; }
            set{
                if (target == value) return;
                target = value;
                NotifyPropertyChanged("Target");
            }
        }
        public int Alarm {
            get{ return alarm; }
            set{
                if (alarm == value) return;
                alarm = value;
                NotifyPropertyChanged("Alarm");
            }
        }
        public double Comp {
            get{ return comp; }
            set{
                if (comp == value) return;
                comp = value;
                NotifyPropertyChanged("Comp");
            }
        }
        public int Shift {
            get{ return shift; }
            set{
                if (shift == value) return;
                shift = value;
                NotifyPropertyChanged("Shift");
            }
        }
        public int BeginNo {
            get{ return beginNo; }
            set{
                if (beginNo == value) return;
                beginNo = value;
                NotifyPropertyChanged("BeginNo");
            }
        }
        public int EndNo {
            get{ return endNo; }
            set{
                if (endNo == value) return;
                endNo = value;
                NotifyPropertyChanged("EndNo");
            }
        }
        public int DataBeginNo {
            get{ return dataBeginNo; }
            set{
                if (dataBeginNo == value) return;
                dataBeginNo = value;
                NotifyPropertyChanged("DataBeginNo");
            }
        }
        public int DataEndNo {
            get{ return dataEndNo; }
            set{
                if (dataEndNo == value) return;
                dataEndNo = value;
                NotifyPropertyChanged("DataEndNo");
            }
        }

        string pname = "test_pname";
        int target = 3000;
        int alarm = 100;
        double comp = 1.0;
        int shift = 0;
        int beginNo = 0;
        int endNo = 40;
        int dataBeginNo = 2;
        int dataEndNo = 30;

        public Profile() {
        }
        /// <summary>
        /// A null path loads the working profile.xml; any other value is passed to the helper as
        /// given.
        /// </summary>
        public Profile(string path) {
            if (path == null) Load(); else Load(path);

        }

        protected void NotifyPropertyChanged(string propertyName) {
            if (this.PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These names are what this class supplies through the ISaveToXml contract as the
        /// properties to store and restore.
        /// </summary>
        public string[] GetSavePropertyNames() {
            return new string[] {
                "PName","Target","Alarm","YRange","Comp","Shift","DataBeginNo","DataEndNo","BeginNo","EndNo"
            };
        }
        public bool Load() {
            return SaveToXmlHepler.Load("profile.xml",this);

        }

        bool Load(string path) {
            return SaveToXmlHepler.Load(path, this);
        }
        /// <summary>
        /// Writes profile.xml first, whatever the name. The named copy is skipped when PName
        /// contains a character invalid in file names, and the method reports success only if both
        /// writes succeed. For PName "A1" the copy goes to profile\A1.xml.
        /// </summary>
        bool Save() {
            bool save1 = SaveToXmlHepler.Save("profile.xml", this);
            bool save2 = IsPlainFileName(PName) && SaveToXmlHepler.Save("profile\\" + PName + ".xml",this);
            return save2 && save1;
        }

        public void Apply() {
            Save();
        }

        /// <summary>
        /// Lists only files whose extension is exactly ".xml", compared case-sensitively. A missing
        /// directory yields an empty list rather than an error.
        /// </summary>
        public void GetList(FObjBase.AsyncCBHandler AsyncDelegate, object AsyncState) {
            DirectoryInfo dir = new DirectoryInfo("profile");
            List<string> names = new List<string>();
            if (dir.Exists) {
                foreach (FileInfo f in dir.GetFiles()) {
                    if (System.IO.Path.GetExtension(f.Name) == ".xml") {
                        names.Add(System.IO.Path.GetFileNameWithoutExtension(f.Name));
                    }
                }
            }
            AsyncDelegate(AsyncState, names);
        }

        /// <summary>
        /// Rejects any name containing a character the platform forbids in file names. Null counts
        /// as plain and is let through.
        /// </summary>
        static bool IsPlainFileName(string productname) {
            return productname == null || productname.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Silently ignores names that fail the check and names whose file does not exist.
        /// </summary>
        public void Del(string productname) {
            if (!IsPlainFileName(productname))
                return;
            string path = "profile\\" + productname+ ".xml";
            if (System.IO.File.Exists(path))
                System.IO.File.Delete(path);
        }

        /// <summary>
        /// Copies the loaded values into a Common.ProfileParam instead of handing out the Profile
        /// itself. When the name fails the check, nothing is loaded and the callback receives the
        /// defaults, for example pname "test_pname" and target 3000.
        /// </summary>
        public void Read(string productname,FObjBase.AsyncCBHandler AsyncDelegate,object AsyncState) {
            Profile profile = new Profile();
            if (IsPlainFileName(productname))
                profile.Load("profile\\" + productname + ".xml");
            Common.ProfileParam reset = new Common.ProfileParam() {
                pname = profile.PName,
                target = profile.Target,
                alarm = profile.Alarm,
                comp = profile.Comp,
                shift = profile.Shift,
                beginNo = profile.BeginNo,
                endNo = profile.EndNo,
                dataBeginNo = profile.DataBeginNo,
                dataEndNo = profile.DataEndNo
            };
            AsyncDelegate(AsyncState, reset);
        }
    }
}
