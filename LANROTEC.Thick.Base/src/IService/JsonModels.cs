/*
 * Defines two data classes for Newtonsoft.Json under opt-in serialization, so only members marked
 * JsonProperty are written and read. The remaining members hold values that exist only at runtime.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PropertyChanged;
using System.ComponentModel;
namespace LANROTEC.Thick.Base.IService
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SampleCell : INotifyPropertyChanged
    {
        [Newtonsoft.Json.JsonProperty]
        public bool Enable { get; set;}
        [Newtonsoft.Json.JsonProperty]
        public bool JustForCheck { get; set;}
        [Newtonsoft.Json.JsonProperty]
        public int OrgAD { get; set;}
        [Newtonsoft.Json.JsonProperty]
        public int Position { get; set;}
        /// <summary>
        /// AD and SampleValue lack JsonProperty, so under OptIn they are neither written to JSON
        /// nor filled from it.
        /// </summary>
        public int AD { get; set;}
        public int SampleValue { get; set;}

        public event PropertyChangedEventHandler PropertyChanged;
    }
    [JsonObject(MemberSerialization.OptIn)]
    public class SampleFeature : INotifyPropertyChanged
    {
        [Newtonsoft.Json.JsonProperty]
        public bool Enable { get; set;}
        [Newtonsoft.Json.JsonProperty]
        public int StartPos { get; set;}
        [Newtonsoft.Json.JsonProperty]
        public int EndPos { get; set;}
        /// <summary>
        /// MaxRelevancy, MaxOffset and ScanData are not serialized. After deserialization,
        /// MaxRelevancy therefore keeps its initial value of -1 and ScanData stays null until code
        /// sets them.
        /// </summary>
        public double MaxRelevancy { get; set;} = -1;
        public int MaxOffset { get; set;}
        public int[] ScanData { get; set;}

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
