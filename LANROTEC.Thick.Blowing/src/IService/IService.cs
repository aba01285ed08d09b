/*
 * Defines the data passed between the blowing-film thickness server and its clients: event
 * arguments carrying scan results, request and response packets for frames, profiles, trends,
 * roll, limit and AD lists, and small cell types. Each Pack_ response embeds the request it
 * answers, so a caller can match a reply to its query. Apart from Clone and ToString, the types
 * hold data only.
 */
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.Server;
using System;
using System.Collections.Generic;
using LANROTEC.Thick.Blowing.Server.Model;
using BriveNia;

namespace LANROTEC.Thick.Blowing.IService
{
    #region IBlowing
    public class RenZiJiaDataEventArgs : EventArgs
    {
        public DateTime Time { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsBackw { get; set; }
        public TimeSpan RPeriod { get; set; }
        public int RCnt { get; set; }
        /// <summary>
        /// Defaults to 1, so a sender that never sets K still delivers 1 rather than 0.
        /// </summary>
        public double K { get; set; } = 1;
        public int OrgBoltNo { get; set; }

        public double RAngle { get; set; }
        public double FilmLength { get; set; }
        public double  FilmVelocity { get; set; }
        public double[] Thicks { get; set; }
        /// <summary>
        /// Each cell pairs an old bolt number with a new one, the same cell type that GM_BlowingFix
        /// keeps in its Map.
        /// </summary>
        public List<BoltMapCell> Boltmap { get; set; }
    }
    public class BoltMapCell
    {
        public int OldNo { get; set; }
        public int NewNo { get; set; }

        /// <summary>
        /// Both numbers are ints, so the copy is fully separate and editing it leaves the original
        /// map entry unchanged.
        /// </summary>
        public BoltMapCell Clone()
        {
            return new BoltMapCell() { NewNo = this.NewNo, OldNo = this.OldNo };
        }
    }

    #endregion
    public class Pack_GetFrameRequest
    {
        public long Id;
        public int Mix;
    }

    public class Pack_GetProfileRequest
    {
        public long Id;

    }

    public class Pack_GetProfileReponse
    {
        /// <summary>
        /// Carries the request back with the result so the receiver knows which Id the profile
        /// belongs to.
        /// </summary>
        public Pack_GetProfileRequest Request;
        public Db_Profile profile;
    }

    public class Pack_GetFrameReponse
    {
        /// <summary>
        /// The frame reply returns a profile and a scan record together, along with the request
        /// that produced them.
        /// </summary>
        public Pack_GetFrameRequest Request;
        public Db_Profile profile;
        public Lc_ScanData scanData;
    }

    public class Pack_GetTrendRequest
    {
        public long Id;
        public int Count;
        public int Interval;
        public int Mix;
        public bool IsSearchByTime;
        public DateTime Time;
    }

    public class Pack_GetTrendReponse
    {
        /// <summary>
        /// Values holds the trend points, each a value with its sigma and time; ScanDataId is
        /// returned beside them.
        /// </summary>
        public Pack_GetTrendRequest Request;
        public List<TrendValue> Values;
        public long ScanDataId;

    }

    public class TrendValue
    {
        public double Sigma { get; set; }
        public double Value { get; set; }
        public DateTime Time { get; set; }
    }

    public class BulkDbTempFrameChangedEventArgs : EventArgs
    {
        public DateTime Time;
        public DateTime EndTime;
        public int StartIndex;

        public double[] D;
    }

    public class ProfileChangedEventArgs : EventArgs
    {
        public bool isInsert;
        public Db_Profile profile;
    }

    public class ScanDataAddedEventArgs : EventArgs
    {
        public Lc_ScanData scandata;
    }
    #region 封包

    public class GetSignListReponse
    {
        public List<SignData> datas;
    }


    public class RollCell
    {
        public DateTime dt;

        /// <summary>
        /// DateTime is a value type, so the clone shares no state with the original.
        /// </summary>
        public RollCell Clone()
        {
            RollCell n = new RollCell();
            n.dt = this.dt;
            return n;
        }

        public override string ToString()
        {
            return dt.ToString();
        }
    }
    public class LimitCell
    {
        /// <summary>
        /// All three times start at DateTime.MinValue until assigned; the counter starts at 0 and
        /// both flags start false.
        /// </summary>
        public DateTime dt_begin = DateTime.MinValue;
        public DateTime dt_end = DateTime.MinValue;
        public int no = 0;
        public bool isDouble = false;
        public DateTime dt_mid = DateTime.MinValue;
        public bool isVirtual = false;

        /// <summary>
        /// Copies all six fields; every field is a value type, so the copy is independent.
        /// </summary>
        public LimitCell Clone()
        {
            LimitCell n = new LimitCell();
            n.dt_begin = this.dt_begin;
            n.dt_end = this.dt_end;
            n.dt_mid = this.dt_mid;
            n.isDouble = this.isDouble;
            n.isVirtual = this.isVirtual;
            n.no = this.no;
            return n;
        }

        public override string ToString()
        {
            // For no=3, isDouble=true, isVirtual=false this gives "3 D (begin-end) " with a
            // trailing space, and "V" is appended only when isVirtual is true.
            return no.ToString()+" "+(isDouble?"D":"S") + $" ({dt_begin.ToString()}-{dt_end.ToString()}) "+(isVirtual ? "V" :"");
        }
    }

    public class GetRollListReponse
    {
        public List<RollCell> datas;
    }

    public class GetRollListRequest
    {
        public DateTime begin;
    }

    public class GetFilmLength3DReponse
    {
        public List<double> datas;
    }

    public class GetLimitListReponse
    {
        public List<LimitCell> datas;
    }

    public class GetLimitListRequest
    {
        public DateTime begin;
    }
    #endregion

    public class ADSingle
    {
        public DateTime dt;
        public double thk;

    }

    public class GetADListReponse
    {
        public List<ADSingle> datas;
    }

    public class GetADListRequest
    {
        public DateTime begin;
    }

}
