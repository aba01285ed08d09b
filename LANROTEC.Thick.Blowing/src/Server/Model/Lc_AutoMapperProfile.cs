/*
 * Builds one shared AutoMapper IMapper that converts in-memory scan, trend and sample records to
 * their table rows and back. The static constructor registers this profile, and the instance
 * constructor defines the maps: arrays and lists are stored as JSON strings, and RPeriod is stored
 * as minutes.
 */
using AutoMapper;
using AutoMapper.Configuration;
using LANROTEC.Thick.Blowing.IService;
using System;
using System.Collections.Generic;

namespace LANROTEC.Thick.Blowing.Server.Model
{
    public class Lc_AutoMapperProfile : Profile
    {
        /// <summary>
        /// Assigned by the static constructor, which runs before the field is first read.
        /// </summary>
        public static IMapper Mapper = null;

        static Lc_AutoMapperProfile()
        {
            var mce = new MapperConfigurationExpression();
            mce.AddProfile<Lc_AutoMapperProfile>();
            var mc = new MapperConfiguration(mce);
            Mapper = new Mapper(mc);
        }

        public Lc_AutoMapperProfile()
        {
            // RPeriod is stored as minutes rounded to two places, so a round trip can lose
            // precision; for example, 90.5 s becomes 1.5083 min, stored as 1.51, and reads back as
            // 90.6 s.
            CreateMap<Lc_ScanData, Db_ScanData>()
                .ForMember(s => s.RPeriod, opt => { opt.MapFrom(s => Math.Round(s.RPeriod.TotalMinutes, 2)); })
                .ForMember(s => s.Thicks, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.SerializeObject(s.Thicks)); })
                .ForMember(s => s.Boltmap, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.SerializeObject(s.Boltmap)); })
                .ReverseMap()
                .ForMember(s => s.RPeriod, opt => { opt.MapFrom(s => TimeSpan.FromMinutes(s.RPeriod)); })
                .ForMember(s => s.Thicks, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.DeserializeObject<double[]>(s.Thicks)); })
                .ForMember(s => s.Boltmap, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.DeserializeObject<List<BoltMapCell>>(s.Boltmap)); });
            // Copies only members whose names match.
            CreateMap<RenZiJiaDataEventArgs, Lc_ScanData>();

            CreateMap<Lc_TrendData, Db_TrendData>()
                .ForMember(s => s.Thicks, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.SerializeObject(s.Thicks)); })
                .ReverseMap()
                .ForMember(s => s.Thicks, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.DeserializeObject<double[]>(s.Thicks)); });

            // SampleADs round-trips as an int array through JSON.
            CreateMap<Lc_Sample, Db_Sample>()
                .ForMember(s => s.SampleADs, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.SerializeObject(s.SampleADs)); })
                .ReverseMap()
                .ForMember(s => s.SampleADs, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>(s.SampleADs)); });
        }
    }
}
