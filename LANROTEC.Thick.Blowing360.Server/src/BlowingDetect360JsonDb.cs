/*
 * Pairs a plain field holder with one static AutoMapper instance that copies values between it and
 * BlowingDetect360 in both directions.
 */
using System;
namespace LANROTEC.Thick.Blowing360.Server
{
    public class BlowingDetect360JsonDb
    {
        public TimeSpan DefaultRPeriod;
        public double FilmLength;
        public double RollPerimeter;
        public bool IsReversed;
        public static AutoMapper.Mapper Mapper { get; } = new AutoMapper.Mapper(new AutoMapper.MapperConfiguration(c =>
        {
            // ReverseMap adds the BlowingDetect360JsonDb-to-BlowingDetect360 map, matching members
            // by name.
            c.CreateMap<BlowingDetect360, BlowingDetect360JsonDb>().ReverseMap();
        }));
    }

}
