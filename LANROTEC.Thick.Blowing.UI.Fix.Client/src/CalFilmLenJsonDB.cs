/*
 * Plain data holder whose public fields carry an angle, roll perimeter, a time period, film
 * length, a 3D flag, lists of roll, limit, per-bolt 3D film length and AD samples, plus bolt
 * numbering.
 */
using LANROTEC.Thick.Blowing.IService;
using System;
using System.Collections.Generic;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    public class CalFilmLenJsonDB
    {
        public double RAngle;

        /// <summary>
        /// 经过膜滚上的点后，滚周长
        /// </summary>
        public double RollPerimeter;

        public TimeSpan RenZiJiaPeriod;

        public double FilmLength;

        public bool Is3D;


        public List<RollCell> mRollList;

        public List<LimitCell> mLimitList;

        public List<double> mFilmLength3D;

        public List<ADSingle> mADList;

        /// <summary>
        /// Bolt numbering starts at 1 unless overwritten; the list fields stay null until assigned.
        /// </summary>
        public int OrgBoltNo = 1;
        /// <summary>
        /// 螺栓数量
        /// </summary>
        public int NBolts;
    }
}
