/*
 * Holds the film sign-detection settings, which are stored through ISaveToXml and can be converted
 * into BlowingDetectJsonDb. GetSavePropertyNames decides which properties the XML helper writes
 * and reads. ToJsonDb loads blowingdetect.xml from the working directory into a new instance and
 * maps it with AutoMapper, returning null when the file is absent.
 */
using AutoMapper;
using LANROTEC.Thick.Blowing.IService;
using Misc;
using System;
using System.IO;

namespace LANROTEC.Thick.Blowing.Server.Update
{
    public class BlowingDetect : ISaveToXml
    {
        /// <summary>
        /// Built once for the type; AutoMapper copies properties whose names match between the two
        /// classes.
        /// </summary>
        public static Mapper Mapper { get; } = new Mapper(new MapperConfiguration(c=> { c.CreateMap<BlowingDetect, BlowingDetectJsonDb>(); }));

        public double RAngle { get; set; }

        public TimeSpan DefaultRPeriod { get; set; }

        public bool IsSign0Double { get; set; }
        public bool IsSign1Double { get; set; }
        public TimeSpan LimitSignTime { get; set; }
        public double FilmLength { get; set; }
        public double RollPerimeter { get; set; }
        public bool IsSignFilter { get; set; }
        public bool IsLackSignMode { get; set; }

        public BlowingSignType SignType { get; set; } = BlowingSignType.Short;

        public bool Is3D { get; set; }
        public string[] GetSavePropertyNames()
        {
            // Lists all eleven properties; a property added to the class but not here is not saved
            // or loaded.
            return new string[] { nameof(RAngle), nameof(LimitSignTime), nameof(FilmLength), nameof(RollPerimeter), nameof(DefaultRPeriod),nameof(IsSign0Double),nameof(IsSign1Double),nameof(SignType),nameof(IsSignFilter),nameof(IsLackSignMode),nameof(Is3D)};
        }
        public static BlowingDetectJsonDb ToJsonDb()
        {
            if (File.Exists("blowingdetect.xml"))
            {
                // A new instance starts with its defaults, such as SignType Short, before Load
                // fills it.
                BlowingDetect d = new BlowingDetect();
                SaveToXmlHepler.Load("blowingdetect.xml", d);
                return Mapper.Map<BlowingDetectJsonDb>(d);
            }
            else
                return null;
        }
    }
}
