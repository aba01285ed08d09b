/*
 * Defines the SQLite storage for heat records and errors, and converts between the stored row and
 * its in-memory form. DbModel is the database context with a thick-heat table and an error table,
 * and it passes its helper to error-logging code through IErrorDBModel. Db_ThickHeat is the flat
 * row: arrays and the bolt map are JSON text, and the period is a number of minutes. Lc_ThickHeat
 * holds the same fields as a TimeSpan, arrays and a list. Lc_AutoMapperProfile maps between the
 * two in both directions through one shared mapper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using SQLite;

using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.Server.Model;
using LANROTEC.Thick.Blowing.IService;

namespace LANROTEC.ZALBETO.Server.Model
{
    public class DbModel: SQLiteDbContext, IErrorDBModel
    {
        public DBTable<Db_ThickHeat> TbThickHeat { get; } = new DBTable<Db_ThickHeat>();

        public DBTable<DB_Error> TbError { get; } = new DBTable<DB_Error>();

        /// <summary>
        /// Opens the context on the given database file, and the parameterless constructor below
        /// delegates here.
        /// </summary>
        public DbModel(string dbpath) : base(dbpath)
        { }

        /// <summary>
        /// Uses a fixed absolute path, so it ignores the working folder that TDGage switches into.
        /// </summary>
        public DbModel()
            : this(@"D:\blowingdata\heats.sqlite3")
        {
        }

        /// <summary>
        /// Exposes the base context's sqliteHelper to callers that hold an IErrorDBModel reference.
        /// </summary>
        SQLiteHelper IErrorDBModel.sqliteHelper
        {
            get
            {
                return sqliteHelper;
            }
        }
    }

    [Table("ThickHeat")]
    public class Db_ThickHeat : IDbBase
    {
        [PropertyIndex(0)]
        [Key]
        public long ID { get; set; }
        [PropertyIndex(1)]
        public DateTime Time { get; set; }
        [PropertyIndex(2)]
        public DateTime EndTime { get; set; }
        [PropertyIndex(3)]
        public bool IsBackw { get; set; }

        /// <summary>
        /// Holds the period as minutes rounded to two decimals, not as a TimeSpan.
        /// </summary>
        [PropertyIndex(4)]
        public double RPeriod { get; set; }
        [PropertyIndex(5)]
        public int RCnt { get; set; }
        [PropertyIndex(6)]
        public int OrgBoltNo { get; set; }
        [PropertyIndex(7)]
        public double RAngle { get; set; }

        [PropertyIndex(8)]
        public double FilmLength { get; set; }
        [PropertyIndex(9)]
        public double FilmVelocity { get; set; }
        [PropertyIndex(10)]
        public double K { get; set; }

        /// <summary>
        /// JSON text of the double array; Boltmap, Heats and PVs below are stored the same way.
        /// </summary>
        [PropertyIndex(11)]
        public string Thicks { get; set; }

        [PropertyIndex(12)]
        public string Boltmap { get; set; }
        [PropertyIndex(13)]
        public bool IsStable { get; set; }
        [PropertyIndex(14)]
        public DateTime HTime { get; set; }

        [PropertyIndex(15)]
        public string Heats { get; set; }
        [PropertyIndex(16)]
        public string PVs { get; set; }
    }
    public class Lc_ThickHeat : IDbBase
    {
        
        public long ID { get; set; }
        
        public DateTime Time { get; set; }
        
        public DateTime EndTime { get; set; }

        public bool IsBackw { get; set; }

        public TimeSpan RPeriod { get; set; }
        public int RCnt { get; set; }
        public int OrgBoltNo { get; set; }
        public double RAngle { get; set; }

        public double FilmLength { get; set; }
        public double FilmVelocity { get; set; }
        public double K { get; set; }

        public double[] Thicks { get; set; }

        public List<BoltMapCell> Boltmap { get; set; }
        public bool IsStable { get; set; }
        public DateTime HTime { get; set; }

        public int[] Heats { get; set; }
        public int[] PVs { get; set; }
    }

    public class Lc_AutoMapperProfile : AutoMapper.Profile
    {
        public static AutoMapper.IMapper Mapper;


        /// <summary>
        /// Runs once, before the class is first used, and builds Mapper from this profile;
        /// AddProfile creates an instance, which runs the constructor below to register the maps.
        /// </summary>
        static Lc_AutoMapperProfile()
        {
            var cfg = new AutoMapper.Configuration.MapperConfigurationExpression();
            cfg.AddProfile<Lc_AutoMapperProfile>();
            var mapperConfiguration = new AutoMapper.MapperConfiguration(cfg);
            Mapper = new AutoMapper.Mapper(mapperConfiguration);
        }

        /// <summary>
        /// The Lc-to-Db map rounds RPeriod to two decimal minutes and serializes the collections,
        /// and ReverseMap then overrides those members for the other direction. Example: 100
        /// seconds is 1.6666 minutes, stored as 1.67, which maps back to 100.2 seconds, so the
        /// period does not round-trip exactly. A null array serializes to the text null and comes
        /// back as null.
        /// </summary>
        public Lc_AutoMapperProfile()
        {
            // http://automapper.org/
            CreateMap<Lc_ThickHeat, Db_ThickHeat>()
                .ForMember(s => s.RPeriod, opt => { opt.MapFrom(s => Math.Round(s.RPeriod.TotalMinutes, 2)); })
                .ForMember(s => s.Thicks, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.SerializeObject(s.Thicks)); })
                .ForMember(s => s.Boltmap, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.SerializeObject(s.Boltmap)); })
                .ForMember(s => s.Heats, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.SerializeObject(s.Heats)); })
                .ForMember(s => s.PVs, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.SerializeObject(s.PVs)); })
                .ReverseMap()
                .ForMember(s => s.RPeriod, opt => { opt.MapFrom(s => TimeSpan.FromMinutes(s.RPeriod)); })
                .ForMember(s => s.Thicks, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.DeserializeObject<double[]>(s.Thicks)); })
                .ForMember(s => s.Boltmap, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.DeserializeObject<List<BoltMapCell>>(s.Boltmap)); })
                .ForMember(s => s.Heats, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>(s.Heats)); })
                .ForMember(s => s.PVs, opt => { opt.MapFrom(s => Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>(s.PVs)); });

        }
    }

}
