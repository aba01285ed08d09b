/*
 * Builds the shared IMapper for roll and sign records, storing each Signs array as a JSON string
 * and reading it back on the reverse map.
 */
using AutoMapper;
using AutoMapper.Configuration;
using LANROTEC.Thick.Blowing.IService;

namespace LANROTEC.Thick.Blowing.Server.Model
{
    public class OrgLc_AutoMapperProfile : Profile
    {
        public static IMapper Mapper = null;

        static OrgLc_AutoMapperProfile()
        {
            var mce = new MapperConfigurationExpression();
            mce.AddProfile<OrgLc_AutoMapperProfile>();
            var mc = new MapperConfiguration(mce);
            Mapper = new Mapper(mc);
        }

        public OrgLc_AutoMapperProfile()
        {
            // Both maps use the same member name Signs, but with RollCell elements here and
            // SignData elements below.
            CreateMap<Lc_Roll, Db_Roll>()
                .ForMember(s => s.Signs, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.SerializeObject(s.Signs)); })
                .ReverseMap()
                .ForMember(s => s.Signs, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.DeserializeObject<RollCell[]>(s.Signs)); });
            CreateMap<Lc_Sign, Db_Sign>()
                .ForMember(s => s.Signs, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.SerializeObject(s.Signs)); })
                .ReverseMap()
                .ForMember(s => s.Signs, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.DeserializeObject<SignData[]>(s.Signs)); });
        }
    }
}
