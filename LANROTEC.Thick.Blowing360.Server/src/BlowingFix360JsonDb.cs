/*
 * Holds the fix mode's saved settings as plain fields with defaults. It also holds one shared
 * AutoMapper that copies them to and from GM_BlowingFix360 in both directions.
 */
using AutoMapper;
using LANROTEC.Thick.Blowing.IService;

namespace LANROTEC.Thick.Blowing360.Server
{
    public class BlowingFix360JsonDb
    {
        public static Mapper Mapper { get; } = new Mapper(new MapperConfiguration(c =>
        {
            c.CreateMap<GM_BlowingFix360, BlowingFix360JsonDb>().ReverseMap();
        }));

        public int ChannelCnt = 88;
        public int BPC = 1;
        public bool IsUsedMap;
        public BoltMapCell[] Map;
        public int OrgBoltNo = 1;
        public bool IsProbeRight = true;
    }
}
