/*
 * One calibration point that pairs a value with its AD reading and a revised AD. It is registered
 * with the XML save helper in the static constructor, which runs once before the type is first
 * used.
 */
using Misc;
using System.ComponentModel;
using System.Xml.Serialization;
using PropertyChanged;

namespace LANROTEC.Thick.Base.Common
{
    [AddINotifyPropertyChangedInterface]
    public class CurveCell : ISaveToXml, INotifyPropertyChanged
    {
        static CurveCell()
        {
            SaveToXmlHepler.Regist(typeof(CurveCell));
        }

        public override string ToString()
        {
            return "value=" + Value.ToString() + " ad=" + AD.ToString() + " revisedad=" + RevisedAD.ToString();
        }

        private int value;
        public int Value { get => value; set => this.value = value; }

        private int ad;
        public int AD { get => ad; set => this.ad = value; }

        private int revisedad;
        public int RevisedAD { get => revisedad; set => this.revisedad = value; }

        /// <summary>
        /// Only Value and AD are listed for saving; RevisedAD is left out of the saved set.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] { "Value", "AD" };
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
