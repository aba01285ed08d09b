/*
 * In-memory forms of the scan, trend and sample records that HistoryDb maps to Db_ rows through
 * Lc_AutoMapperProfile before inserting them. Their Time values decide whether the current
 * profile's EndTime moves forward.
 */
using LANROTEC.OBJComponents.Server.Model;
using LANROTEC.Thick.Blowing.IService;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LANROTEC.Thick.Blowing.Server.Model
{
    public class Lc_ScanData
    {
        public long ID { get; set; }

        /// <summary>
        /// A Time later than the profile's EndTime makes HistoryDb extend that EndTime.
        /// </summary>
        public DateTime Time { get; set; }

        public DateTime EndTime { get; set; }

        public bool IsBackw { get; set; }

        /// <summary>
        /// Stored as minutes rounded to two decimals.
        /// </summary>
        public TimeSpan RPeriod { get; set; }

        public int RCnt { get; set; }

        public int OrgBoltNo { get; set; }

        public double RAngle { get; set; }

        public double FilmLength { get; set; }

        public double FilmVelocity { get; set; }

        public double K { get; set; }

        /// <summary>
        /// Stored as a JSON string and read back as double[].
        /// </summary>
        public double[] Thicks { get; set; }

        public List<BoltMapCell> Boltmap { get; set; }
    }

    public class Lc_TrendData
    {
        public long ID { get; set; }

        public DateTime Time { get; set; }

        public double K { get; set; }

        public double[] Thicks { get; set; }
    }

    public class Lc_Sample
    {
        public long ID { get; set; }

        public DateTime Time { get; set; }

        /// <summary>
        /// Stored as a JSON string and read back as int[].
        /// </summary>
        public int[] SampleADs { get; set; }
    }
}
