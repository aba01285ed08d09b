/*
 * Keeps three time-stamped buffers (AD samples, position readings and input-status readings) and
 * joins them by time, so each AD sample gets a position and an input status. AddAD, AddPos and
 * AddIStatus feed the buffers. GetTimeGridAdv walks AD samples from the newest back, interpolates
 * the position at each sample's time with GetPos and looks up the status with GetIStatus. Both
 * lookups go through searchIndex, which reuses the last hit stored in pos_start_idx or
 * istatus_start_idx. ToGrid then averages AD values per grid, where the grid is position divided
 * by posOfGrid. NotifyGridIStatusEvent separately turns input-status changes over one sweep into
 * position ranges for subscribers.
 */
using Misc;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

// 时间同步网格数据
namespace BriveNia
{
    public class TimeGridAdvHelper
    {
        Logger logger = LogManager.GetCurrentClassLogger();
        // 时间点AD数据
        RList<DataTimeUnit> ADPool = new RList<DataTimeUnit>(60000);
        /// <summary>
        /// Position readings. AddPos keeps their times strictly increasing, which GetPos needs for
        /// a nonzero interpolation span and searchIndex needs for its scans.
        /// </summary>
        RList<DataTimeUnit> PosPool = new RList<DataTimeUnit>(60000);
        /// <summary>
        /// Input-status readings with the position recorded alongside. AddIStatus keeps their times
        /// non-decreasing but, unlike PosPool, accepts repeats of the same time.
        /// </summary>
        RList<DataTimeUnit2> IStatusPool = new RList<DataTimeUnit2>(60000);
        // 记录每次搜索的结果
        int istatus_start_idx = -1;
        /// <summary>
        /// Hint index for searches in PosPool, as istatus_start_idx is for IStatusPool; -1 makes
        /// the next search start from the newest record.
        /// </summary>
        int pos_start_idx = -1;

        /// <summary>
        /// Dropping both hints sends the next searchIndex calls back to the newest record instead
        /// of the last hit.
        /// </summary>
        void ResetSearch()
        {
            istatus_start_idx = -1;
            pos_start_idx = -1;
        }
        // 外部注入程序
        #region
        // 清空数据
        public void Init()
        {
            Clear();
        }

        // 添加新数据
        public void AddAD(int[] ads, DateTime start_dt, double ts_ms)
        {
            // Sample i is stamped start_dt + i*ts_ms milliseconds, at 10000 ticks per ms. For
            // example, ts_ms = 1.28 gives sample 3 an offset of 38400 ticks, which is 3.84 ms.
            // These times are not checked against samples already in ADPool, so the lookups that
            // stop at the first too-early sample depend on batches arriving in time order.
            for (int i = 0; i < ads.Count(); i++)
            {
                DateTime tmp_dt = start_dt + TimeSpan.FromTicks((long)(10000 * i * ts_ms));
                ADPool.RAdd(new DataTimeUnit { data = ads[i], dt = tmp_dt });
            }
        }
        // 添加位置数据
        public void AddPos(int pos, DateTime time)
        {
            if (PosPool.Count() > 0)
            {
                // A time earlier than the newest record drops the whole buffer, so the pool never
                // holds out-of-order times. An equal time is ignored, which keeps the first
                // position given for that time.
                if (time < PosPool.Last().dt)
                {
                    PosPool.Clear();
                }
                else if (time == PosPool.Last().dt)
                {
                    return; // 同一时间点，不添加
                }
            }
            PosPool.RAdd(new DataTimeUnit() { data = pos, dt = time });
        }
        // 添加输入位置数据
        public void AddIStatus(UInt16 istatus, int pos, DateTime time)
        {
            if (IStatusPool.Count() > 0)
            {
                // Same restart on a backward time as AddPos, but an equal time is still appended.
                if (time < IStatusPool.Last().dt)
                {
                    IStatusPool.Clear();
                }
            }
            IStatusPool.RAdd(new DataTimeUnit2() { istatus = istatus, pos = pos, dt = time });
        }
        // 添加位置数据（数据为空时）
        public void AddPos_Default(int pos, DateTime time)
        {
            // Only seeds an empty buffer, so a reading already stored is never displaced by this
            // default.
            if (PosPool.Count() == 0)
            {
                AddPos(pos, time);
            }
        }
        // 添加输入位置数据（数据为空时）
        public void AddIStatus_Default(UInt16 istatus, int pos, DateTime time)
        {
            if (IStatusPool.Count() == 0)
            {
                AddIStatus(istatus, pos, time);
            }
        }
        // 清空数据
        public void Clear()
        {
            PosPool.Clear();
            ADPool.Clear();
            IStatusPool.Clear();
            ResetSearch();
        }
        #endregion
        // 滑动窗口获取出 start_idx，在区间结尾的找到 endtime并往回找pos滑动窗口第一周期的pos起始点
        bool GetIdxFromPosPool(int start_pos, DateTime endtime, out int start_idx, out int end_idx)
        {
            // Finds where the current sweep began. end_idx is the newest position record at or
            // before endtime; the loop then walks back while the recorded position keeps getting
            // closer to start_pos. For example, start_pos 100 with positions (oldest to newest)
            // 300,200,100,100,150,250 and end_idx 5: the walk goes 250, 150, then 100 at index 3,
            // index 2 repeats 100, and index 1 (200) is farther, so start_idx = 3. The method
            // returns false only when no record is at or before endtime.
            start_idx = -1;

            end_idx = searchIndex(PosPool, endtime, -1);
            if (end_idx == -1) return false;

            int pos = Int32.MinValue;
            int lastPosIdx = -1;
            for (int i = end_idx; i >= 0; --i)
            {
                int pos1 = PosPool[i].data;
                if (pos == Int32.MinValue)
                {
                    pos = pos1;
                    lastPosIdx = i;
                    continue;
                }
                if (pos != pos1)
                {
                    if (Math.Abs(pos1 - start_pos) > Math.Abs(pos - start_pos))
                    {
                        start_idx = lastPosIdx;
                        return true;
                    }
                    else if (Math.Abs(pos1 - start_pos) == Math.Abs(pos - start_pos))
                    {
                        // A tie in distance also ends the walk, keeping the newer record.
                        start_idx = lastPosIdx;
                        return true;
                    }
                    else
                    {
                        pos = pos1;
                        lastPosIdx = i;
                        continue;
                    }
                }
            }

            // The walk reached the oldest record while still approaching start_pos, so the sweep
            // is taken to start at index 0.
            start_idx = 0;
            return true;
        }
        // 获取某时间点的输入状态
        UInt16 GetIStatus(DateTime dt)
        {
            // Storing the result as the next hint keeps consecutive lookups of nearby times short,
            // and a result of -1 resets the hint. 0xFFFF (all bits set) is returned when dt
            // precedes the first record or the buffer is empty.
            int idx = searchIndex(IStatusPool, dt, istatus_start_idx);
            istatus_start_idx = idx;
            if (idx < 0) return 0xFFFF;
            else return IStatusPool[idx].istatus;

        }
        // 获取某时间点的输入状态
        UInt16 GetIStatus(DateTime dt, out int index)
        {
            // Same as the overload above, but also returns the index, which GetIStatusRange uses
            // to continue from that record (-1 when there is none).
            index = searchIndex(IStatusPool, dt, istatus_start_idx);
            istatus_start_idx = index;
            if (index < 0) return 0xFFFF;
            else return IStatusPool[index].istatus;

        }
        /// <summary>
        /// 缓存池位置索引
        /// </summary>
        /// <param name="time"></param>
        /// <param name="idx">idx-1,idx时间之间</param>
        /// <returns></returns>
        int GetPos(DateTime time, int idx)
        {
            // An empty buffer yields Int32.MinValue and a single record yields its own value,
            // since interpolation needs two records.
            if (PosPool.Count() == 0) return Int32.MinValue;
            if (PosPool.Count() == 1) return PosPool[0].data;

            // 数据超出范围 
            if (idx < 0) idx = 0;
            // Clamping makes times before the first record or after the last one extrapolate from
            // the first or last pair.
            if (idx >= PosPool.Count() - 1) idx = PosPool.Count() - 2;

            // Linear interpolation between records idx and idx+1. Example: idx at 0 ms with pos
            // 1000, idx+1 at 10 ms with pos 1200, and time 4 ms. Then steps = -200, timeSpan =
            // -100000 ticks, time minus the later record = -60000 ticks, and posOffset = -200 *
            // -60000 / -100000 = -120, giving 1080. The int cast truncates toward zero.
            double steps = PosPool[idx].data - PosPool[idx + 1].data;
            TimeSpan timeSpan = PosPool[idx].dt - PosPool[idx + 1].dt;
            double posOffset = steps * (time - (PosPool[idx + 1].dt)).Ticks / (timeSpan.Ticks);
            return (int)(posOffset + PosPool[idx + 1].data);
        }
        // 搜索dt的侧左小的索引位置
        int searchIndex<T>(List<T> list, DateTime dt, int searchStartIdx) where T : IDataTimeUnit
        {
            // Returns the largest index whose dt is at or before the given time, or -1 when the
            // list is empty or the time precedes its first record. Times at or past the newest
            // record return that record at once. The list must be in non-decreasing time order.
            if (list.Count() == 0) return -1;
            int last_idx = list.Count() - 1;
            if (dt >= list[last_idx].dt)
            {
                return last_idx;
            }
            if (dt < list[0].dt)
            {
                return -1;
            }

            // 从上次搜索的idx开始搜索
            int idx = searchStartIdx;
            // 搜索状态
            SearchState state = SearchState.ContinueLastTime;
            // 不可用，重新取
            if (idx < 0 || idx >= last_idx)
            {
                // A hint below zero or at the last index cannot be used, so the search runs
                // backward from the newest record.
                idx = last_idx;
                state = SearchState.Back;
            }
            else if (state == SearchState.ContinueLastTime)
            {
                // state is still ContinueLastTime here, so every usable hint reaches this test. If
                // the hinted record is not later than dt, the match lies at or after it; otherwise
                // it lies before it.
                if (list[idx].dt <= dt)
                {
                    state = SearchState.ForwToCheck;
                }
                else
                {
                    state = SearchState.Back;
                }
            }

            if (state == SearchState.ForwToCheck)
            {
                // 向前寻找
                while (true)
                {
                    // Forward scan: the first record later than dt stops it and the record before
                    // is the answer, so among equal times the newest is returned. The earlier
                    // check against the newest time guarantees such a record exists in an ordered
                    // list.
                    DateTime dt_1 = list[idx].dt;
                    if (dt_1 > dt)
                    {
                        // 确认
                        idx--; // 向后移动
                        return idx;
                    }
                    idx++;
                    if (idx > last_idx)
                    {
                        throw new Exception("之前没有判断出 时间点在列表后，异常！！");
                    }
                }

            }
            else
            {
                // 向后寻找
                while (true)
                {
                    // Backward scan: the first record at or before dt is the answer. The earlier
                    // check against the first time guarantees one exists in an ordered list.
                    DateTime dt_1 = list[idx].dt;
                    if (dt_1 <= dt)
                    {
                        return idx;
                    }
                    idx--;
                    if (idx < 0)
                    {
                        throw new Exception("之前没有判断出 时间点在列表前，异常！！");
                    }
                }
            }

        }

        int GetPos(DateTime dt)
        {
            // A time before the first record gives -1, which becomes 0 so GetPos extrapolates from
            // the first pair.
            int idx = searchIndex(PosPool, dt, pos_start_idx);
            pos_start_idx = idx;
            if (idx < 0)
                idx = 0;
            return GetPos(dt, idx);
        }

        /// <summary>
        /// 使用 时间缓冲区数据，获取网格数据
        /// </summary>
        /// <param name="start_dt"></param>
        /// <param name="end_dt"></param>
        /// <returns></returns>
        public List<GridAdvUnit> GetTimeGridAdv(DateTime start_dt, DateTime end_dt)
        {
            List<GridAdvUnit> gridAdvs = new List<GridAdvUnit>();
            // Walks from newest to oldest and stops at the first sample before start_dt, which
            // requires ADPool to be in time order. Samples in [start_dt, end_dt] are kept. Moving
            // backward in time lets each searchIndex call step only a few records from the
            // previous hint. The list is reversed at the end so it runs oldest to newest.
            for (int i = 0; i < ADPool.Count(); i++)
            {
                int myid = ADPool.Count() - 1 - i;
                if (ADPool[myid].dt < start_dt)
                {
                    break;
                }
                if (ADPool[myid].dt <= end_dt)
                {
                    var gridAdvUnit = new GridAdvUnit();
                    gridAdvUnit.dt = ADPool[myid].dt;
                    gridAdvUnit.ad = ADPool[myid].data;
                    gridAdvUnit.pos = GetPos(gridAdvUnit.dt);
                    gridAdvUnit.istatus = GetIStatus(gridAdvUnit.dt);
                    gridAdvs.Add(gridAdvUnit);
                }
            }
            gridAdvs.Reverse();
            return gridAdvs;
        }
        /// <summary>
        /// 通过AD和Position的缓冲区数据，获取网格数据
        /// </summary>
        /// <param name="end_dt"></param>
        /// <param name="direction"></param>
        /// <param name="grid_start"></param>
        /// <param name="grid_len"></param>
        /// <param name="posOfGrid"></param>
        /// <returns></returns>
        public List<GridAdvUnit> GetTimeGridAdv(DateTime end_dt, DIRECTION direction, int grid_start, int grid_len, int posOfGrid)
        {
            // Restarts both hints at the newest record, because this walk also begins at the
            // newest sample.
            ResetSearch();

            List<GridAdvUnit> gridAdvs = new List<GridAdvUnit>();

            // posMid and posBegin are grid numbers, compared with sample position / posOfGrid.
            // Example: POSITIVE, grid_start 0, grid_len 100, posOfGrid 20 gives posMid 50 and
            // posBegin 0. The walk switches to FindBegin once a grid drops below 50 (pos 999 gives
            // 49) and finishes at grid 0 or less. NEGATIVE with the same values gives posBegin 99
            // and finishes at grid 99 or more.
            int posMid = grid_start + grid_len / 2;
            int posBegin = direction == DIRECTION.POSITIVE ? grid_start : grid_start + grid_len - 1;
            GetGridAdvState gridAdvState = GetGridAdvState.FindEnd;// 0 找终点 ，1 找中线，2 找开始，3 完成
            // Every sample from the first one at or before end_dt back to the one that meets the
            // begin test is kept, including that last one.
            for (int i = 0; i < ADPool.Count() && gridAdvState != GetGridAdvState.Finish; i++)
            {
                int myid = ADPool.Count() - 1 - i;
                switch (gridAdvState)
                {
                    case GetGridAdvState.FindEnd:// 找位置结尾对应的AD
                        if (ADPool[myid].dt <= end_dt)
                        {
                            gridAdvState = GetGridAdvState.FindMid;
                            var gridAdvUnit = new GridAdvUnit();
                            gridAdvUnit.dt = ADPool[myid].dt;
                            gridAdvUnit.ad = ADPool[myid].data;
                            gridAdvUnit.pos = GetPos(gridAdvUnit.dt);
                            gridAdvUnit.istatus = GetIStatus(gridAdvUnit.dt);
                            gridAdvs.Add(gridAdvUnit);
                        }
                        break;
                    case GetGridAdvState.FindMid:// 找中点对应的AD
                        var gridAdvUnit1 = new GridAdvUnit();
                        gridAdvUnit1.dt = ADPool[myid].dt;
                        gridAdvUnit1.ad = ADPool[myid].data;
                        gridAdvUnit1.pos = GetPos(gridAdvUnit1.dt);
                        gridAdvUnit1.istatus = GetIStatus(gridAdvUnit1.dt);
                        gridAdvs.Add(gridAdvUnit1);

                        // Integer division truncates toward zero, so positions -19 to 19 all fall
                        // in grid 0 when posOfGrid is 20. posOfGrid must not be zero.
                        int grid_mid = gridAdvUnit1.pos / posOfGrid;
                        if (direction == DIRECTION.POSITIVE)
                        {
                            if (grid_mid < posMid)
                            {
                                gridAdvState = GetGridAdvState.FindBegin;
                            }
                        }
                        else
                        {
                            if (grid_mid > posMid)
                            {
                                gridAdvState = GetGridAdvState.FindBegin;
                            }
                        }

                        break;
                    case GetGridAdvState.FindBegin:// 找开始点对应的AD
                        var gridAdvUnit2 = new GridAdvUnit();
                        gridAdvUnit2.dt = ADPool[myid].dt;
                        gridAdvUnit2.ad = ADPool[myid].data;
                        gridAdvUnit2.pos = GetPos(gridAdvUnit2.dt);
                        gridAdvUnit2.istatus = GetIStatus(gridAdvUnit2.dt);
                        gridAdvs.Add(gridAdvUnit2);

                        int grid_begin = gridAdvUnit2.pos / posOfGrid;
                        if (direction == DIRECTION.POSITIVE)
                        {
                            if (grid_begin <= posBegin)
                            {
                                gridAdvState = GetGridAdvState.Finish;
                            }
                        }
                        else
                        {
                            if (grid_begin >= posBegin)
                            {
                                gridAdvState = GetGridAdvState.Finish;
                            }
                        }

                        break;
                }



            }
            // When the buffer runs out first, the error is logged and the partial list is still
            // returned.
            if (gridAdvState != GetGridAdvState.Finish)
            {
                logger.Error($"GetGridAdv({end_dt},{direction},start={grid_start},len={grid_len},posOfGrid={posOfGrid}) 不能在缓冲区找到完整的数据");
            }
            gridAdvs.Reverse();
            return gridAdvs;
        }

        void toGrid_step1(int[] grids_sum, int[] grids_cnt, int gridLen, int grid_idx, int ad)
        {
            // Grid indexes outside [0, gridLen) and values that MyBase.ISVALIDATA rejects are
            // dropped without being counted.
            if (grid_idx < 0 || grid_idx >= gridLen)
            {
                return;
            }
            if (!MyBase.ISVALIDATA(ad))
                return;
            grids_cnt[grid_idx]++;
            grids_sum[grid_idx] += ad;
        }

        // 程序调用，返回
        // grid算法，字段的开始位置，先进入的尾部，
        public int[] ToGrid(IEnumerable<GridAdvUnit> gridAdvUnits, int posOfGrid, int gridLen)
        {

            int[] grids_sum = new int[gridLen];
            int[] grids_cnt = new int[gridLen];

            int last_grid_idx = -1;
            foreach (var gridAdv in gridAdvUnits)
            {
                int grid_idx = gridAdv.pos / posOfGrid;

                // When the position jumped over more than one grid since the previous sample, the
                // current AD value also goes to the grids from the previous one up to but not
                // including the current one, so skipped grids are not left empty. For example,
                // going from grid 3 to 6 fills 3, 4 and 5 here and 6 below. Going from 6 down to 3
                // fills 6, 5 and 4.
                if (last_grid_idx != -1 && Math.Abs(last_grid_idx - grid_idx) > 1)
                {
                    // 取平均
                    if (last_grid_idx < grid_idx)
                    {
                        for (int i = last_grid_idx; i < grid_idx; i++)
                        {
                            toGrid_step1(grids_sum, grids_cnt, gridLen, i, gridAdv.ad);
                        }
                    }
                    else
                    {
                        for (int i = last_grid_idx; i > grid_idx; i--)
                        {
                            toGrid_step1(grids_sum, grids_cnt, gridLen, i, gridAdv.ad);
                        }
                    }
                }

                toGrid_step1(grids_sum, grids_cnt, gridLen, grid_idx, gridAdv.ad);

                last_grid_idx = grid_idx;
            }

            // Each grid gets its truncated integer average; a grid with no valid sample gets
            // MyBase.NULL_VALUE.
            for (int i = 0; i < gridLen; i++)
            {
                if (grids_cnt[i] == 0)
                    grids_sum[i] = MyBase.NULL_VALUE;
                else
                    grids_sum[i] = grids_sum[i] / grids_cnt[i];
            }

            return grids_sum;
        }

        // AD值延迟 adLag 个数据
        public int[] ToGrid(IEnumerable<GridAdvUnit> gridAdvUnits, int posOfGrid, int gridLen, int adLag)
        {
            int[] grids_sum = new int[gridLen];
            int[] grids_cnt = new int[gridLen];

            int last_grid_idx = -1;
            // gridAdvUnits is counted and indexed again on each pass, so it must yield the same
            // items every time it is enumerated.
            for (int idx_gridAdvs = 0; idx_gridAdvs < gridAdvUnits.Count(); idx_gridAdvs++)
            {
                var gridAdv = gridAdvUnits.ElementAt(idx_gridAdvs);

                // The AD value comes from the sample adLag places earlier, clamped at both ends,
                // while the position comes from the current sample. For example, with adLag 2,
                // sample 5 uses the AD of sample 3, and samples 0 to 2 all use the AD of sample 0.
                int idx_gridAdv_real = idx_gridAdvs - adLag;
                if (idx_gridAdv_real < 0) idx_gridAdv_real = 0;
                else if (idx_gridAdv_real > gridAdvUnits.Count() - 1) idx_gridAdv_real = gridAdvUnits.Count() - 1;
                var gridAdv_real = gridAdvUnits.ElementAt(idx_gridAdv_real);
                int adValue = gridAdv_real.ad;

                int grid_idx = gridAdv.pos / posOfGrid;

                if (last_grid_idx != -1 && Math.Abs(last_grid_idx - grid_idx) > 1)
                {
                    // 取平均
                    if (last_grid_idx < grid_idx)
                    {
                        for (int i = last_grid_idx; i < grid_idx; i++)
                        {
                            toGrid_step1(grids_sum, grids_cnt, gridLen, i, adValue);
                        }
                    }
                    else
                    {
                        for (int i = last_grid_idx; i > grid_idx; i--)
                        {
                            toGrid_step1(grids_sum, grids_cnt, gridLen, i, adValue);
                        }
                    }
                }

                toGrid_step1(grids_sum, grids_cnt, gridLen, grid_idx, adValue);

                last_grid_idx = grid_idx;
            }

            for (int i = 0; i < gridLen; i++)
            {
                if (grids_cnt[i] == 0)
                    grids_sum[i] = MyBase.NULL_VALUE;
                else
                    grids_sum[i] = grids_sum[i] / grids_cnt[i];
            }

            return grids_sum;
        }


        #region GridIstatusPush, 状态回调
        /// <summary>
        /// One entry per input-status bit number, each holding the combined handlers for that
        /// number.
        /// </summary>
        List<GridIstatusPush> mGridIStatusEventList = new List<GridIstatusPush>();

        // 增加回调事件
        public void GridIStatusEventAdd(int istatus_no, GridIStatusEventHander func)
        {

            // Adding a handler for a number already present adds it to that entry's event, so each
            // number keeps one entry.
            IEnumerable<GridIstatusPush> _list = mGridIStatusEventList.Where((_g) => _g.istatus_no == istatus_no);
            if (_list.Count() > 0)
            {
                GridIstatusPush _p = _list.First();
                _p.GridIStatusEvent += func;
            }
            else
            {
                GridIstatusPush tmp_f = new GridIstatusPush() { istatus_no = istatus_no };
                tmp_f.GridIStatusEvent += func;
                mGridIStatusEventList.Add(tmp_f);
            }
        }

        // 删除回调事件
        public void GridIStatusEventDel(int istatus_no, GridIStatusEventHander func)
        {
            IEnumerable<GridIstatusPush> _list = mGridIStatusEventList.Where((_g) => _g.istatus_no == istatus_no);
            if (_list.Count() > 0)
            {
                GridIstatusPush _p = _list.First();
                _p.GridIStatusEvent -= func;
                // An entry is dropped once its last handler is removed; removing a handler under
                // an unknown number does nothing.
                if (_p.IsNoEvent())
                {
                    mGridIStatusEventList.Remove(_p);
                }
            }
        }

        // 通知回调
        public void NotifyGridIStatusEvent(DIRECTION direction, int pos_start, int pos_len, int marker, DateTime dt, object sender)
        {
            // With no subscribers, no buffer lookups are made.
            if (mGridIStatusEventList.Count() <= 0) return;

            int start_idx;
            int end_idx;
            
            var pos_begin = 0; // 从小到大的 起始位置
            var pos_end = 0;
            // pos_begin is where the sweep starts in its direction of travel and pos_end is where
            // it stops. For example, NEGATIVE with pos_start 100 and pos_len 50 gives pos_begin
            // 149 and pos_end 100.
            if (direction == DIRECTION.POSITIVE)
            {
                pos_begin = pos_start;
                pos_end = pos_start + pos_len - 1;
            }
            else
            {
                pos_end = pos_start;
                pos_begin = pos_start + pos_len - 1;
            }

            // The sweep's start time comes from the newest position record closest to pos_begin
            // before dt. If there is no position record at or before dt, no event is sent.
            bool flag = GetIdxFromPosPool(pos_begin, dt, out start_idx, out end_idx);
            if (!flag) return;
            DateTime start_dt = PosPool[start_idx].dt;// 由距离计算出
            DateTime end_dt = dt;

            // 对每一个推送标识
            foreach (var istatus_event in mGridIStatusEventList)
            {
                // Every registered bit number gets its own ranges over the same times and
                // positions.
                GetIStatusRange(istatus_event.istatus_no, start_dt, end_dt, direction, pos_begin, pos_end, out List<Range> data0, out List<Range> data1);
                // 发送事件
                istatus_event.Notify(sender, new GridIStatusEventArgs()
                {
                    direction = direction,
                    istatus_no = istatus_event.istatus_no,
                    marker = marker,
                    pos_start = pos_start,
                    pos_len = pos_len,
                    data_0 = data0,
                    data_1 = data1
                });
            }
        }

        // 在指定时间范围[start_dt,end_dt)， 方向direction和位置范围[start_pos,end_pos]， 检索输入状态istatus_no的状态， 结果为分布在两个表内data0 和 data1
        void GetIStatusRange(int istatus_no, DateTime start_dt, DateTime end_dt, DIRECTION direction, int start_pos, int end_pos, out List<Range> data0, out List<Range> data1)
        {
            data0 = new List<Range>();
            data1 = new List<Range>();

            UInt16 status;
            int idx;
            // The status at start_dt is the one in force when the sweep began. When idx is -1, no
            // record precedes start_dt, and the whole span is reported as data1 with the low
            // position first.
            status = GetIStatus(start_dt, out idx);
            if (idx == -1)
            {
                // 无记录
                if (direction == DIRECTION.POSITIVE)
                    data1.Add(new Range { Begin = start_pos, End = end_pos });
                else
                    data1.Add(new Range { Begin = end_pos, End = start_pos });
            }
            else
            {

                // 输入状态1， 0
                var oldStatus1 = MyBase.CHECKBIT(status, istatus_no);
                // POSITIVE:|__data1_,_data0_|_data1_
                // NEGATIVE:|_data1_|_data0_,__data1_|
                Range rangeTmp = new Range
                {
                    Begin = start_pos
                };
                // Each later record before end_dt whose bit differs closes the open range at that
                // record's position. The range goes to data1 if the bit was set during it and to
                // data0 otherwise, and a new range opens at the same position. Positions are the
                // recorded ones, not interpolated.
                for(int i=idx+1;i<IStatusPool.Count();i++)
                {
                    status = IStatusPool[i].istatus;
                    var pos = IStatusPool[i].pos;
                    var curStatus = MyBase.CHECKBIT(status, istatus_no);
                    if (IStatusPool[i].dt >= end_dt)
                    {
                        break;
                    }
                    if (curStatus != oldStatus1)
                    {
                        rangeTmp.End = pos;
                        if (oldStatus1) data1.Add(rangeTmp);
                        else data0.Add(rangeTmp);
                        oldStatus1 = curStatus;

                        rangeTmp = new Range
                        {
                            Begin = pos
                        };
                    }
                }

                // The last range ends one past end_pos in the direction of travel, so at this
                // point every End is exclusive.
                rangeTmp.End = direction == DIRECTION.POSITIVE ? end_pos + 1 : end_pos - 1;
                if (oldStatus1) data1.Add(rangeTmp);
                else data0.Add(rangeTmp);


                // For POSITIVE, subtracting 1 makes each End inclusive. Example: start_pos 0,
                // end_pos 99, with the bit set until a change recorded at pos 40, gives data1
                // {0,39} and data0 {40,99}.
                if (direction == DIRECTION.POSITIVE)
                {
                    for (int i = 0; i < data0.Count(); i++)
                    {
                        data0[i].End -= 1;
                    }
                    for (int i = 0; i < data1.Count(); i++)
                    {
                        data1[i].End -= 1;
                    }
                }
                else
                {
                    // For NEGATIVE, adding 1 makes each End inclusive; Begin and End are then
                    // swapped and the list reversed so ranges run from low to high. Example:
                    // start_pos 99, end_pos 0, bit set until pos 60: data1 {99,60} becomes {61,99}
                    // and data0 {60,-1} becomes {0,60}. The Range objects are changed in place.
                    for (int i = 0; i < data0.Count(); i++)
                    {
                        data0[i].End += 1;
                        int tmp = data0[i].End;
                        data0[i].End = data0[i].Begin;
                        data0[i].Begin = tmp;
                    }
                    data0.Reverse();
                    for (int i = 0; i < data1.Count(); i++)
                    {
                        data1[i].End += 1;
                        int tmp = data1[i].End;
                        data1[i].End = data1[i].Begin;
                        data1[i].Begin = tmp;
                    }
                    data1.Reverse();
                }

            }
        }
        #endregion
        /// <summary>
        /// Stages of the backward walk in the second GetTimeGridAdv, in order; Finish ends the
        /// loop.
        /// </summary>
        enum GetGridAdvState
        {
            FindEnd, // 找结束点的AD
            FindMid,// 找中点的AD
            FindBegin,// 找开始点的AD
            Finish,// 找完成
        }

        // 全局推送事件，
        class GridIstatusPush
        {
            public int istatus_no;
            // 全局推送事件
            public event GridIStatusEventHander GridIStatusEvent;

            /// <summary>
            /// Invokes the handlers only when at least one is registered.
            /// </summary>
            public void Notify(object sender, GridIStatusEventArgs e)
            {
                GridIStatusEvent?.Invoke(sender, e);
            }

            
            // 没有任何注册
            public bool IsNoEvent()
            {
                // True once every handler has been removed, which GridIStatusEventDel uses to drop
                // the entry.
                return GridIStatusEvent == null ? true : false;
            }
        }

        /// <summary>
        /// searchIndex starts in ContinueLastTime and moves to Back or ForwToCheck before it scans.
        /// </summary>
        enum SearchState { ContinueLastTime, Back, ForwToCheck }

    }

    public delegate void GridIStatusEventHander(object sender, GridIStatusEventArgs e);

    // 带时间的数据
    interface IDataTimeUnit
    {
        DateTime dt { get; set; }
    }

    // 时间点网格数据
    struct DataTimeUnit : IDataTimeUnit
    {
        public int data;// AD值
        public DateTime dt { get; set; }// 记录时间
        /// <summary>
        /// Prints the AD value and the time as raw ticks.
        /// </summary>
        public override string ToString()
        {
            return data.ToString() + " |" + dt.Ticks.ToString();
        }
    }
    // Istatus 输入状态的记录
    struct DataTimeUnit2 : IDataTimeUnit
    {
        public UInt16 istatus;// 输入状态
        public int pos;// 记录位置
        public DateTime dt { get; set; }// 记录时间
        public override string ToString()
        {
            // The status is printed in hex with at least two digits.
            return pos.ToString() + "(" + istatus.ToString("X2") + ") |" + dt.ToString();
        }
    }

}
