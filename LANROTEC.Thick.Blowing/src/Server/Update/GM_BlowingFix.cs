/*
 * Holds the bolt-channel settings, including an optional old-to-new bolt renumbering map. They are
 * stored through ISaveToXml and copied field by field into BlowingFixJsonDb. The static
 * constructor registers BoltMapCell with the XML helper before any instance is created.
 */
using LANROTEC.Thick.Blowing.IService;
using Misc;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LANROTEC.Thick.Blowing.Server.Update
{
    public class GM_BlowingFix : ISaveToXml
    {
        static GM_BlowingFix()
        {
            SaveToXmlHepler.Regist(typeof(BoltMapCell));
        }

        /// <summary>
        /// Defaults of 88 channels, BPC 1 and OrgBoltNo 1 apply until a load replaces them.
        /// </summary>
        public int ChannelCnt { get; set; } = 88;

        public int BPC { get; set; } = 1;

        public int OrgBoltNo { get; set; } = 1;

        public bool IsUsedMap { get; set; } = false;
        /// <summary>
        /// Get-only, so the list object is fixed and only its contents can change.
        /// </summary>
        public List<BoltMapCell> Map { get; } = new List<BoltMapCell>();

        public string[] GetSavePropertyNames()
        {
            return new string[] { nameof(ChannelCnt), nameof(BPC), nameof(OrgBoltNo), nameof(IsUsedMap), nameof(Map) };
        }

        public static BlowingFixJsonDb ToJsonDb()
        {
            if (File.Exists("renzijiafix.xml"))
            {
                GM_BlowingFix s = new GM_BlowingFix();
                SaveToXmlHepler.Load("renzijiafix.xml", s);
                BlowingFixJsonDb json = new BlowingFixJsonDb();
                json.ChannelCnt = s.ChannelCnt;
                json.BPC = s.BPC;
                json.OrgBoltNo = s.OrgBoltNo;
                json.IsUsedMap = s.IsUsedMap;
                // ToArray puts the list into a new array, but the BoltMapCell objects themselves
                // are shared, not cloned.
                json.Map = s.Map.ToArray();
                return json;
            }
            else
                return null;
        }
    }
}
