/*
 * Holds the caption shown on each key of an on-screen keyboard and rewrites all of them from two
 * mode flags. UpdateKey picks one of three layouts: Is123 takes precedence over IsCapsLock, so
 * symbols show regardless of caps, and otherwise caps chooses upper- or lowercase letters. The
 * constructor sets both flags false and builds the lowercase layout before subscribing to its own
 * PropertyChanged event, so later notifications naming either flag rebuild the captions.
 */
using System.ComponentModel;

namespace LANROTEC.ControlLibrary.UI.OSK
{
    public class FullKeyboardViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each Key property holds a caption string, and To123, ToUpper or ToLower overwrite them
        /// as a set.
        /// </summary>
        public string KeyQ { get; set; }
        public string KeyW { get; set; }
        public string KeyE { get; set; }
        public string KeyR { get; set; }
        public string KeyT { get; set; }

        public string KeyY { get; set; }
        public string KeyU { get; set; }
        public string KeyI { get; set; }
        public string KeyO { get; set; }
        public string KeyP { get; set; }

        public string KeyA { get; set; }
        public string KeyS { get; set; }
        public string KeyD { get; set; }
        public string KeyF { get; set; }
        public string KeyG { get; set; }
        public string KeyH { get; set; }

        public string KeyJ { get; set; }
        public string KeyK { get; set; }
        public string KeyL { get; set; }

        public string KeyZ { get; set; }
        public string KeyX { get; set; }
        public string KeyC { get; set; }
        public string KeyV { get; set; }
        public string KeyB { get; set; }
        public string KeyN { get; set; }
        public string KeyM { get; set; }

        /// <summary>
        /// Only consulted when Is123 is false.
        /// </summary>
        public bool IsCapsLock { get; set; }

        public bool Is123 { get; set; }

        public string KeyDot { get; set; }

        public FullKeyboardViewModel()
        {
            IsCapsLock = false;
            Is123 = false;
            UpdateKey();

            PropertyChanged += FullKeyPad_PropertyChanged;
        }

        /// <summary>
        /// Property names are compared as literal strings, so renaming Is123 or IsCapsLock requires
        /// updating these checks.
        /// </summary>
        private void FullKeyPad_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Is123")
            {
                UpdateKey();
            }

            if (e.PropertyName == "IsCapsLock")
            {
                UpdateKey();
            }

        }

        /// <summary>
        /// Precedence example: with Is123 true and IsCapsLock true the To123 layout is used, so
        /// KeyQ is "1", not "Q".
        /// </summary>
        private void UpdateKey()
        {
            if (Is123)
            {
                To123();
            }
            else
            {
                if (IsCapsLock)
                    ToUpper();
                else
                    ToLower();
            }
        }

        /// <summary>
        /// The top row Q to P becomes digits 1 to 0, the two lower rows become punctuation, and
        /// KeyDot becomes a period.
        /// </summary>
        private void To123()
        {
            KeyQ = "1";
            KeyW = "2";
            KeyE = "3";
            KeyR = "4";
            KeyT = "5";
            KeyY = "6";
            KeyU = "7";
            KeyI = "8";
            KeyO = "9";
            KeyP = "0";
            KeyA = "!";
            KeyS = "@";
            KeyD = "#";
            KeyF = "$";
            KeyG = "%";
            KeyH = "&";
            KeyJ = "*";
            KeyK = "(";
            KeyL = ")";
            KeyZ = "'";
            KeyX = "/";
            KeyC = "-";
            KeyV = "_";
            KeyB = ":";
            KeyN = ";";
            KeyM = "?";
            KeyDot = ".";
        }

        /// <summary>
        /// KeyDot shows a comma in both letter layouts; only the 123 layout gives it a period.
        /// </summary>
        private void ToUpper()
        {
            KeyQ = "Q";
            KeyW = "W";
            KeyE = "E";
            KeyR = "R";
            KeyT = "T";
            KeyY = "Y";
            KeyU = "U";
            KeyI = "I";
            KeyO = "O";
            KeyP = "P";
            KeyA = "A";
            KeyS = "S";
            KeyD = "D";
            KeyF = "F";
            KeyG = "G";
            KeyH = "H";
            KeyJ = "J";
            KeyK = "K";
            KeyL = "L";
            KeyZ = "Z";
            KeyX = "X";
            KeyC = "C";
            KeyV = "V";
            KeyB = "B";
            KeyN = "N";
            KeyM = "M";
            KeyDot = ",";
        }

        private void ToLower()
        {
            KeyQ = "q";
            KeyW = "w";
            KeyE = "e";
            KeyR = "r";
            KeyT = "t";
            KeyY = "y";
            KeyU = "u";
            KeyI = "i";
            KeyO = "o";
            KeyP = "p";
            KeyA = "a";
            KeyS = "s";
            KeyD = "d";
            KeyF = "f";
            KeyG = "g";
            KeyH = "h";
            KeyJ = "j";
            KeyK = "k";
            KeyL = "l";
            KeyZ = "z";
            KeyX = "x";
            KeyC = "c";
            KeyV = "v";
            KeyB = "b";
            KeyN = "n";
            KeyM = "m";
            KeyDot = ",";
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
