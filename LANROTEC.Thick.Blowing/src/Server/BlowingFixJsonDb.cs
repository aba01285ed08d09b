/*
 * Holds blowing fix settings and converts them to and from GM_BlowingFix through one shared static
 * mapper.
 */
using LANROTEC.Thick.Blowing.IService;

namespace LANROTEC.Thick.Blowing.Server
{
    /// <summary>
    /// 用json來存固化參數.
    /// </summary>
    public class BlowingFixJsonDb
    {
        public bool IsUsedMap = false;
        public BoltMapCell[] Map;
        public int ChannelCnt = 88;  //探棒個數.
        public int BPC = 1;   //1個探頭幾根bolt.
        public int OrgBoltNo = 1;  //那一根bolt為0點參考, 
        public bool IsProbeRight = true;  //是否探頭再機台的右手邊.

        /// <summary>
        /// Created once on first use of the class and shared by every caller.
        /// </summary>
        public static AutoMapper.Mapper Mapper
        {
            get;
        } = new AutoMapper.Mapper(new AutoMapper.MapperConfiguration(
               c =>
               {
                   // ReverseMap also maps back to GM_BlowingFix, matching members by name.
                   c.CreateMap<GM_BlowingFix, BlowingFixJsonDb>().ReverseMap();
               }));
    }
}
