/*
 * For a film sample seen at a given time, works out the time it passed a point one film length
 * earlier, the film speed then, and the swing angle at that time. Roll timestamps give film
 * position by linear interpolation, with roll i at position i × RollPerimeter. Subtracting the
 * film length gives an earlier position, which is turned back into a time. Limit cells mark when
 * the swing rests at one end; between them the angle moves at constant speed across RAngle, and
 * beyond the known cells it is extrapolated. Init must run before any query, and it keeps the
 * caller's lists by reference, so later changes to them are seen.
 */
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Blowing.IService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client {
    public class BlowingDetectCore {
        /// <summary>
        /// Where LimitList_FindIndex places a time relative to the limit cells; MaybeInCell means
        /// the matching cell has no end time yet.
        /// </summary>
        enum ListFindIndexResult {
            Future,             //未来时刻
            InCell,             //检测周期内
            MaybeInCell,        //可能检测周期内
            BetweenCells,       //限制周期之间
            Past                //更早的时刻
        }
        /// <summary>
        /// Full swing width: unwrapped angles run from -RAngle/2 to +RAngle/2 before GetAngle maps
        /// them into [0, 360).
        /// </summary>
        public double RAngle;                       //风环角度
        public double RollPerimeter;                //圆排周长
        /// <summary>
        /// Used as the traverse time after the last limit, and before the first limit when only one
        /// limit exists.
        /// </summary>
        public TimeSpan RenZiJiaPeriod;             //检测周期
        /// <summary>
        /// Multiplied by 1000 to match the position scale of RollPerimeter; 3D offsets are added to
        /// it.
        /// </summary>
        public double FilmLength;
        /// <summary>
        /// Init sets it to the limit count. The index mapping also allows a larger value, in which
        /// case the list holds only the latest limits.
        /// </summary>
        public int RotationCnt;                    //总旋转次数
        public bool Is3D;
        /// <summary>
        /// Must be in ascending time; the searches scan from the newest entry down.
        /// </summary>
        public List<RollCell> mRollList;
        /// <summary>
        /// Ordered by dt_begin; a cell with no == 0 is the negative end, any other value the
        /// positive end.
        /// </summary>
        public List<LimitCell> mLimitList;
        /// <summary>
        /// Offsets to FilmLength, one bucket per equal slice of the swing.
        /// </summary>
        public List<double> mFilmLength3D;
        public BlowingDetectCore() { 
        }
        public void Init(double RAngle, double RollPerimeter, TimeSpan RenZiJiaPeriod, double FilmLength, bool Is3D, List<RollCell> rolls, List<LimitCell> limits, List<double> filmLength3D)
        {
            this.RAngle = RAngle;
            this.RollPerimeter = RollPerimeter;
            this.RenZiJiaPeriod = RenZiJiaPeriod;
            this.FilmLength = FilmLength;
            this.Is3D = Is3D;
            this.mFilmLength3D = filmLength3D;
            mRollList = rolls;
            mLimitList = limits;
            this.RotationCnt = limits.Count();
        }
        private int RotationCntToLimitIndex(int rotationcnt) { 
            if(RotationCnt == 0) return -1;
            // Inverse of LimitIndexToRotationCnt; after Init it reduces to rotationcnt - 1.
            return rotationcnt - 1 - (RotationCnt - mLimitList.Count);
        }

        private int LimitIndexToRotationCnt(int index) {
            if (RotationCnt == 0) return 0;
            // Example with 5 stored limits and RotationCnt 12: index 0 maps to 12 - 5 + 0 + 1 = 8.
            // After Init, index i maps to i + 1, and -1 maps to 0.
            return RotationCnt - mLimitList.Count + index + 1;
        }

        private double GetFilmLength3D(double angle) { 
            if(mFilmLength3D == null || mFilmLength3D.Count() == 0) return FilmLength;
            // Shifts the signed angle to 0..RAngle and picks a bucket. With 4 offsets and RAngle
            // 360, -90 becomes 90 and gives index 1, while +180 gives index 4, clamped to 3.
            angle += RAngle / 2;
            int index = (int)(mFilmLength3D.Count() * angle / RAngle);
            if (index < 0) index = 0;
            else if(index >= mFilmLength3D.Count()) index = mFilmLength3D.Count() - 1;
            
            return this.FilmLength + mFilmLength3D[index];
        }

        private double GetFilmLength3D(DateTime dt) { 
            double angle;
            Misc.DIRECTION direction;
            int rotationCnt;
            bool inCV;
            // Takes the unwrapped signed angle from LimitListSearch rather than GetAngle, because
            // the bucket maths expects -RAngle/2..RAngle/2.
            LimitListSearch(dt, out angle, out direction, out rotationCnt, out inCV);

            return GetFilmLength3D(angle);
        }

        public int GetFilmInfo(out FilmInfo filminfo, DateTime dt)
        {
            double filmlength = FilmLength;
            // The 3D length is looked up from the angle at dt itself, not at the earlier time.
            if (Is3D) filmlength = GetFilmLength3D(dt);
            filminfo = null;
            DateTime dt_ago;
            double ago_velocity;
            // Code 1 leaves filminfo null. Codes 0 and -1 both fill it, with -1 meaning the
            // earlier time was interpolated from the first roll interval or extrapolated before
            // it.
            int recode = GetAgo(dt, filmlength, out dt_ago, out ago_velocity);            
            if (recode == 1)
            {
                return recode;
            }
            double angle;
            Misc.DIRECTION direction;
            int rotationCnt;
            bool inCV;
            GetAngle(dt_ago, out angle, out direction, out rotationCnt, out inCV);
            filminfo = new FilmInfo { angle = angle, filmVelocity = ago_velocity, direction = direction, rotationCnt = rotationCnt, inCV = inCV };
            return recode;
        }
        private int GetAgo(DateTime dt, double filmlength, out DateTime ago_dt, out double ago_velocity)
        {
            ago_dt = DateTime.MinValue;
            ago_velocity = 0;
            int index;
            int recode;
            // A -1 result (dt before the first roll) is not rejected; index stays 0 and the
            // position is extrapolated backwards.
            recode = RollList_FindIndex(dt, out index);
            if (recode == 1)
            {
                return recode;//超出范围
            }
            double position = RollList_GetPosition(index, dt);
            // Example with RollPerimeter 1000, rolls 10 s apart and dt 25 s after the first roll:
            // index 2 gives position 2500. A film length of 1 brings it to 1500, which is 15 s
            // after the first roll, at velocity 6.
            position -= filmlength * 1000;
            recode = RollList_GetDateTime(out index, position, out ago_dt);
            ago_velocity = RollList_GetVelocity(index);
            return recode;
        }
        private int GetFuture(DateTime dt, double filmlength, out DateTime dt_future)
        {
            dt_future = DateTime.MinValue;
            double position;
            int index;
            int recode = RollList_FindIndex(dt, out index);
            if (recode == -1) position = RollList_GetPosition(0, dt);
            else if (recode == 0) position = RollList_GetPosition(index, dt);
            else return recode;

            position += filmlength * 1000;
            recode = RollList_GetDateTime(out index, position, out dt_future);
            return recode;
        }

        private void LimitListCal_ConstantVelocity(DateTime dtEnd, DateTime dtStart, int noStart, DateTime dt, out double angle, out Misc.DIRECTION direction)
        {
            TimeSpan ts_period = dt - dtStart;
            TimeSpan ts_renziPeriod = dtEnd - dtStart;
            // Fraction of the gap elapsed, scaled to RAngle. With RAngle 360, a 60 s gap and dt 15
            // s after the start, this gives 90, which becomes -90 when starting from no 0.
            angle = RAngle * ts_period.Ticks / ts_renziPeriod.Ticks;
            if (noStart == 0)
            {
                angle = -RAngle / 2 + angle;
                direction = Misc.DIRECTION.Negtive;
            }
            else
            {
                angle = RAngle / 2 - angle;
                direction = Misc.DIRECTION.Positive;
            }
        }
        //查找限制区参数
         private void LimitListSearch(DateTime dt, out double angle, out Misc.DIRECTION direction, out int rotationCnt, out bool inCV)
         {
             int index;
             ListFindIndexResult findRet = LimitList_FindIndex(dt, out index);
             switch (findRet)
             {
                 case ListFindIndexResult.Future:
                     if (mLimitList.Count == 0)
                     {
                         throw new Exception("参数出错 mLimitList.Count == 0");
                     }
                     DateTime dtLimitEnd = mLimitList[index].dt_end;
                     int noLimitEnd = mLimitList[index].no;
                     rotationCnt = this.LimitIndexToRotationCnt(index);
                     // Clamped so the angle stops at the opposite end one period after the last
                     // limit instead of overshooting.
                     if (dt > dtLimitEnd + RenZiJiaPeriod)
                     {
                         dt = dtLimitEnd + RenZiJiaPeriod;
                     }
                     DateTime dtRenziEnd = dtLimitEnd + RenZiJiaPeriod;
                     inCV = true;
                     LimitListCal_ConstantVelocity(dtRenziEnd, dtLimitEnd, noLimitEnd, dt, out angle, out direction);
                     break;
                 case ListFindIndexResult.BetweenCells:
                     dtLimitEnd = mLimitList[index].dt_end;
                     // Between two cells the swing travels from the end of cell index to the
                     // beginning of the next one.
                     dtRenziEnd = mLimitList[index + 1].dt_begin;
                     noLimitEnd = mLimitList[index].no;
                     rotationCnt = this.LimitIndexToRotationCnt(index);
                     inCV = true;
                     LimitListCal_ConstantVelocity(dtRenziEnd, dtLimitEnd, noLimitEnd, dt, out angle, out direction);
                     break;
                 case ListFindIndexResult.Past:
                     int noLimitStart;
                     // Before the first cell the swing is assumed to come from the opposite end.
                     if (mLimitList[0].no == 0) noLimitStart = 1;
                     else noLimitStart = 0;
                     // Before the first limit, the gap is assumed to match the gap after it (or the
                     // detection period when there is none), and the start limit is taken as the
                     // opposite of limit 0.
                     dtLimitEnd = mLimitList.Count > 1 ? mLimitList[0].dt_begin - (mLimitList[1].dt_begin - mLimitList[0].dt_end) : mLimitList[0].dt_begin - RenZiJiaPeriod;
                     dtRenziEnd = mLimitList[0].dt_begin;
                     rotationCnt = this.LimitIndexToRotationCnt(-1);
                     inCV = true;
                     LimitListCal_ConstantVelocity(dtRenziEnd, dtLimitEnd, noLimitStart, dt, out angle, out direction);
                     break;
                 case ListFindIndexResult.InCell:
                     noLimitEnd = mLimitList[index].no;
                     rotationCnt = this.LimitIndexToRotationCnt(index);
                     // inCV is false while resting at a limit and true in every constant-velocity
                     // case.
                     inCV = false;
                     if (noLimitEnd == 0)
                     {
                         angle = -RAngle / 2;
                         direction = Misc.DIRECTION.Negtive;
                     }
                     else
                     {
                         angle = RAngle / 2;
                         direction = Misc.DIRECTION.Positive;
                     }
                     break;
                 default:
                     noLimitEnd = mLimitList[index].no;
                     // An open cell, whose end is not yet recorded, is treated as resting at its
                     // limit.
                     rotationCnt = index + 1;
                     inCV = false;
                     if (noLimitEnd == 0)
                     {
                         angle = -RAngle / 2;
                         direction = Misc.DIRECTION.Negtive;
                     }
                     else
                     {
                         angle = RAngle / 2;
                         direction = Misc.DIRECTION.Positive;
                     }
                     break;
             }
         }

        //已知膜中某点所在圆排及时刻，返回该点的位置
        private double RollList_GetPosition(int idx, DateTime dt)
        {
            DateTime dt_big = mRollList[idx + 1].dt;
            double big_position = (idx + 1) * RollPerimeter;
            DateTime dt_small = mRollList[idx].dt;
            double small_position = idx * RollPerimeter;
            // Linear interpolation within roll interval idx; a dt outside the interval
            // extrapolates along the same line.
            return (big_position - small_position) * (dt - dt_small).Ticks / (dt_big - dt_small).Ticks + small_position;
        }
        //已知膜中某点所在圆排返回该点的速度
        private double RollList_GetVelocity(int idx)
        {
            DateTime dt_big = mRollList[idx + 1].dt;
            DateTime dt_small = mRollList[idx].dt;
            // Film distance over time: one RollPerimeter per roll interval, divided by 1000 and by
            // the interval in minutes. For example, 1000 in 10 s gives 6.
            return this.RollPerimeter / 1000 / dt_big.Subtract(dt_small).TotalMinutes;
        }
        //已知膜中某点所在圆排及位置，返回膜中某点的时刻
        private DateTime RollList_GetDateTime(int idx, double position)
        {
            DateTime dt_big = mRollList[idx + 1].dt;
            double big_position = (idx + 1) * RollPerimeter;
            DateTime dt_small = mRollList[idx].dt;
            double small_position = idx * RollPerimeter;
            // Inverse of RollList_GetPosition: maps a position back to a time inside interval idx.
            return dt_small.Add(new TimeSpan((long)((dt_big - dt_small).Ticks * (position - small_position) / (big_position - small_position))));
        }
        //已知膜中某点位置返回该点的时刻 0表示正常 1表示超出膜长 -1表示更早
        private int RollList_GetDateTime(out int idx, double position, out DateTime dt)
        {
            idx = 0;
            dt = DateTime.MinValue;
            if (mRollList.Count == 0) return 1;
            // Finds the highest roll whose start position is at or below the given position.
            // Landing on the last roll means there is no later timestamp to interpolate to, so it
            // returns 1.
            for (int i = mRollList.Count - 1; i > 0; --i)
            {
                if (position >= i * RollPerimeter)
                {
                    idx = i;
                    if (idx == mRollList.Count - 1) return 1;
                    dt = RollList_GetDateTime(i, position);
                    return 0;
                }
            }
            // Any position below RollPerimeter, including one inside the first interval, ends here
            // with -1; its time still comes from interval 0.
            idx = 0;
            dt = RollList_GetDateTime(0, position);
            return -1;
        }
        private int RollList_FindIndex(DateTime dt, out int index)
        {
            index = 0;
            // At least two rolls are needed to form one interval.
            if (mRollList.Count <= 1) return 1;
            for (int i = mRollList.Count - 1; i >= 0; --i)
            {
                if (dt >= mRollList[i].dt)
                {
                    // At or after the newest roll there is no next timestamp, so the time counts
                    // as out of range.
                    if (i == mRollList.Count - 1)
                    {
                        index = i;
                        return 1;
                    }
                    else
                    {
                        index = i;
                        return 0;
                    }
                }
            }
            // Earlier than every roll; index stays 0.
            return -1;
        }

        private ListFindIndexResult LimitList_FindIndex(DateTime dt, out int index) {
            index = 0;
            if (mLimitList.Count <= 0)
            {
                throw new Exception("参数出错 mLimitList.Count == 0");
            }
            // Newest first, so the first cell that began at or before dt is the one chosen.
            for (int i = mLimitList.Count - 1; i >= 0; --i)
            {
                LimitCell limit = mLimitList[i];
                if (dt >= limit.dt_begin)
                {
                    index = i;
                    if (limit.dt_end == DateTime.MinValue)
                    {
                        return ListFindIndexResult.MaybeInCell;
                    }
                    if (dt <= mLimitList[i].dt_end)
                    {
                        return ListFindIndexResult.InCell;
                    }
                    if (i == mLimitList.Count - 1)
                    {
                        return ListFindIndexResult.Future;
                    }
                    return ListFindIndexResult.BetweenCells;
                }
            }
            return ListFindIndexResult.Past;
        }

        private bool GetAngle(DateTime dt, out double angle, out Misc.DIRECTION direction, out int rotationCnt, out bool inCV)
        {
            inCV = true;
            direction = Misc.DIRECTION.Negtive;
            rotationCnt = 0;

            LimitListSearch(dt, out angle, out direction, out rotationCnt, out inCV);

            double angleNew = 0;
            angleNew += angle;  //风刀所在角度
            // Maps the signed angle into [0, 360) with a single step, so -90 becomes 270.
            if (angleNew >= 360) angleNew -= 360;
            else if (angleNew < 0) angleNew += 360;
            angle = angleNew;
            return true;
        }
        /// <summary>
        /// Result filled by GetFilmInfo: the wrapped angle and direction at the earlier time, plus
        /// the film velocity of the roll interval it falls in.
        /// </summary>
        public class FilmInfo
        {
            public double angle;
            public Misc.DIRECTION direction;
            public double filmVelocity;
            public int rotationCnt;
            public bool inCV;
        }
    }
}
