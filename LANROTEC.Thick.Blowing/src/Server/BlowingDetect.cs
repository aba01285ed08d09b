/*
 * Turns input edges from a device into a model of a frame that swings between two limit signals
 * and of film pulled over a roll, and answers time, angle and film-length queries from that model.
 * Init must run first: it wires status edges into update_limit and update_roll and registers
 * OnPoll. Limit edges, optionally debounced through PopSign, feed one of two state machines that
 * build mLimitList, while roll edges append timestamps to mRollList. OnPoll derives Angle,
 * Direction and FilmVelocity from both lists, adds virtual limit cells when a limit is overdue,
 * and calls Clear when signals stop. A film position is the roll pulse index times RollPerimeter,
 * interpolated in time, so GetAgo and GetFuture step FilmLength metres back or forward, and
 * LimitListSearch turns a time into a frame angle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LANROTEC.Thick.Blowing.Server
{
    public class BlowingDetect : LANROTEC.Thick.Blowing.IService.IBlowingDetectService, INotifyPropertyChanged
    {
        /// <summary>
        /// Mark numbers passed to the poll module with each delayed PopSign registration, one for
        /// limit 0 and one for limit 1.
        /// </summary>
        const int MARKNO_DELAY0 = 1;
        const int MARKNO_DELAY1 = 2;
        /// <summary>
        /// Bit positions are 1-based here; every test subtracts one, so limit 0, limit 1 and the
        /// roll use zero-based bits 8, 9 and 10.
        /// </summary>
        const int Limit0_bit = 9;
        const int Limit1_bit = 10;
        const int Roll_bit = 11;
        /// <summary>
        /// Reference start time used in place of a limit cell when no earlier cell exists; Clear
        /// sets it to now, update_param_for_limit backs it off one RenZiJiaPeriod from the first
        /// cell, and LimitListSearch pulls it earlier for queries before it.
        /// </summary>
        private DateTime mDefaultTime;
        /// <summary>
        /// Roll pulse timestamps; entry i stands for film position i * RollPerimeter, so every
        /// position is measured from the oldest entry kept.
        /// </summary>
        Misc.RList<LANROTEC.Thick.Blowing.IService.RollCell> mRollList;
        public Misc.RList<LANROTEC.Thick.Blowing.IService.LimitCell> mLimitList;
        /// <summary>
        /// Raw limit edges with their interval to the previous edge, served by GetSignList and
        /// numbered through FirstSignBM and LastSignBM.
        /// </summary>
        private Misc.RList<LANROTEC.Thick.Blowing.IService.SignData> mSignList;
        private string file_path = "blowingdetect.json";
        private string file_path_filmlength3d = "filmlength3d.json";

        /// <summary>
        /// Sets defaults, then Clear resets the runtime state. The handler is subscribed last,
        /// after all defaults are assigned.
        /// </summary>
        public BlowingDetect()
        {
            RAngle = 337;
            DefaultRPeriod = TimeSpan.FromMinutes(8);
            RenZiJiaPeriod = DefaultRPeriod;
            LimitSignTime = TimeSpan.FromSeconds(4);
            SignType = LANROTEC.Thick.Blowing.IService.BlowingSignType.Short;
            IsSign0Double = false;
            IsSign1Double = false;
            IsLackSignMode = false;
            RollPerimeter = 314;
            FilmLength = 25;
            Angle = 0;
            Direction = Misc.DIRECTION.TP_LEFT;
            FilmVelocity = 0;
            // The sizes passed here are the constructor arguments of the lists that hold roll,
            // limit and sign records.
            mRollList = new Misc.RList<LANROTEC.Thick.Blowing.IService.RollCell>(4000);
            mLimitList = new Misc.RList<LANROTEC.Thick.Blowing.IService.LimitCell>(20);
            mSignList   = new Misc.RList<LANROTEC.Thick.Blowing.IService.SignData>(30);
            LastLimitNo = -1;
            RotationCnt = 0;
            Clear();
            PropertyChanged += RenZiJiaAndFilmPositionDetect_PropertyChanged;
        }

        /// <summary>
        /// Maps a public rotation number to an index in mLimitList, whose last cell carries number
        /// RotationCnt. Example: RotationCnt 10 with 3 cells gives 10 -&gt; 2, 8 -&gt; 0 and 7
        /// -&gt; -1. Returns -1 whenever no rotation has been counted.
        /// </summary>
        private int RotationCntToLimitIndex(int rotationcnt)
        {
            if (RotationCnt == 0)
                return -1;
            else
                return rotationcnt - 1 - (RotationCnt - mLimitList.Count);
        }

        /// <summary>
        /// Inverse of RotationCntToLimitIndex: with RotationCnt 10 and 3 cells, index 2 gives 10
        /// and index -1 gives 7. Returns 0 when no rotation has been counted.
        /// </summary>
        private int LimitIndexToRotationCnt( int index )
        {
            if (RotationCnt == 0)
                return 0;
            else
                return RotationCnt-mLimitList.Count+index+1;
        }

        /// <summary>
        /// Replaces each out-of-range parameter with a fixed fallback. The fallbacks for RAngle
        /// (350) and DefaultRPeriod (5.8 min) are not the constructor defaults (337 and 8 min).
        /// LimitSignTime has only an upper bound of 30 s.
        /// </summary>
        public void CheckParamErr()
        {
            if (RAngle < 100 || RAngle > 360)
            {
                RAngle = 350;
            }
            if (DefaultRPeriod.TotalMinutes < 4 || DefaultRPeriod.TotalMinutes > 25)
            {
                DefaultRPeriod = TimeSpan.FromMinutes(5.8);
            }
            if (FilmLength < 0 || FilmLength > 100)
            {
                FilmLength = 25;
            }
            if (RollPerimeter < 100 || RollPerimeter > 1000)
            {
                RollPerimeter = 314;
            }
            if (LimitSignTime.TotalSeconds > 30)
            {
                LimitSignTime = TimeSpan.FromSeconds(4);
            }
        }

        /// <summary>
        /// Limit times waiting for enough roll data to be projected forward by FilmLength; filled
        /// only while FilmInfoChangedEvent has subscribers.
        /// </summary>
        private List<DateTime> mdtFilmInfoChangedEventList = new List<DateTime>();
        /// <summary>
        /// Queues a changed time and tries at once to send the event.
        /// </summary>
        private void TouchFilmInfoChanged(DateTime dt)
        {
            if (FilmInfoChangedEvent == null) return;
            mdtFilmInfoChangedEventList.Add(dt);
            TouchFilmInfoChanged();
        }

        /// <summary>
        /// Drains the queue from its oldest entry. GetFuture result 1 means the target lies beyond
        /// the newest roll interval, so draining stops and update_roll retries on the next roll
        /// pulse. Result 0 empties the whole queue and raises one event for the oldest entry.
        /// Result -1 (extrapolated before the first roll interval) drops that entry and raises the
        /// event only if it was the last one; otherwise the next entry is tried.
        /// </summary>
        private void TouchFilmInfoChanged()
        {
            if (FilmInfoChangedEvent == null) return;
            while (mdtFilmInfoChangedEventList.Count > 0)
            {
                DateTime dt = mdtFilmInfoChangedEventList.First();
                DateTime dt_future;
                int ret = GetFuture(dt, out dt_future);
                if (ret == 1)
                {
                    return;
                }
                else if (ret == 0)
                {
                    //ok, sent event
                    mdtFilmInfoChangedEventList.Clear();
                    FilmInfoChangedEvent.Invoke(this, new FilmInfoChangedEventArgs(dt_future));
                }
                else
                {
                    mdtFilmInfoChangedEventList.RemoveAt(0);
                    if (mdtFilmInfoChangedEventList.Count == 0)
                    {
                        //ok, sent event
                        FilmInfoChangedEvent.Invoke(this, new FilmInfoChangedEventArgs(dt_future));
                    }
                }
            }
        }

        /// <summary>
        /// FilmLength, RollPerimeter and RAngle changes re-announce from four cells back and
        /// RenZiJiaPeriod changes from one cell back. DefaultRPeriod is copied into RenZiJiaPeriod
        /// so that its announcement goes through the RenZiJiaPeriod branch. Other properties are
        /// ignored.
        /// </summary>
        private void RenZiJiaAndFilmPositionDetect_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "FilmLength" && e.PropertyName != "RollPerimeter" && e.PropertyName != "RAngle")
            {
                if (e.PropertyName == "RenZiJiaPeriod")
                {
                    TouchFilmInfoChanged_lastLimit(1);
                }
                else if (e.PropertyName == "DefaultRPeriod")
                {
                    RenZiJiaPeriod = DefaultRPeriod;    //dt 由RenZiJiaPeriod事件中处理，边界事件会影响到RenZiJiaPeriod重新计算。如果单独哪里处理，未无法统一。
                }
            }
            else
            {
                TouchFilmInfoChanged_lastLimit(4);
            }
        }

        /// <summary>
        /// Chooses the start time to re-announce. With 6 cells and last_cnt 4, i = 1, so cell 1's
        /// dt_begin is used. When i is 0 or below (for example 2 cells and last_cnt 1),
        /// mDefaultTime is used rather than cell 0.
        /// </summary>
        private void TouchFilmInfoChanged_lastLimit(int last_cnt)
        {
            if (mLimitList.Count < last_cnt)
            {
                last_cnt = mLimitList.Count;
            }
            int i = mLimitList.Count - last_cnt - 1;
            if (i <= 0)
            {
                TouchFilmInfoChanged(mDefaultTime);
            }
            else
            {
                TouchFilmInfoChanged(mLimitList[i].dt_begin);
            }
        }

        /// <summary>
        /// Connects device status edges to limit and roll handling, and registers OnPoll with the
        /// poll module's GENERAL configuration.
        /// </summary>
        public void Init(BriveNia.ILanrotecAD flyad)
        {
            flyad.IStatusChangedEvent += flyad_IStatusChangedEvent;

            FObjBase.PollModule.Current.Poll_Config(FObjBase.PollModule.POLL_CONFIG.GENERAL, OnPoll);
        }

        /// <summary>
        /// Handles one limit edge per event. Limit 0 is tested first, so if both limit bits change
        /// in the same event only limit 0 is processed. A limit counts as on (isClose) when its
        /// status bit is cleared.
        /// </summary>
        private void update_limit( BriveNia.IStatusChangedEventArgs e )
        {
            bool isChange = false;
            DateTime dt = e.Time;
            int i0 = -1;
            bool isClose = false;//信号灯通
            if (Misc.MyBase.CHECKBIT(e.IChanged, Limit0_bit - 1))
            {
                isChange = true;
                i0 = 0;
                if( Misc.MyBase.CHECKBIT(e.IStatus, Limit0_bit - 1)==false)
                {
                    isClose = true;
                }
            }
            else if (Misc.MyBase.CHECKBIT(e.IChanged, Limit1_bit - 1))
            {
                isChange = true;
                i0 = 1;
                if( Misc.MyBase.CHECKBIT(e.IStatus, Limit1_bit - 1) == false)
                {
                    isClose = true;
                }
            }
            if( isChange == false)
            {
                return;
            }
            LANROTEC.Thick.Blowing.IService.SignData sd = new LANROTEC.Thick.Blowing.IService.SignData()
            {
                No = i0,
                Time = dt,
                On = isClose,
            };
            // Interval is the time since the previous recorded edge of either limit; the first
            // edge keeps its default.
            if (mSignList.Count() > 0)
            {
                var last = mSignList.Last();
                sd.Interval = dt - last.Time;
            }
            mSignList.RAdd(sd);
            // Refreshes the first and last sign numbers after every append, so clients can tell
            // which signs are buffered.
            FirstSignBM = mSignList.Index2No(0);
            LastSignBM = mSignList.GetLastNo();
            
            // With filtering on, edges are collected per limit and judged together SIGN_DELAY_MS
            // (150 ms) later in PopSign. Without filtering each edge goes straight to the state
            // machine.
            if( IsSignFilter )
            {
                if( i0 == 0)
                {
                    mSign0ListNoJudge.Add(mSignList.Last());
                    FObjBase.PollModule.Current.Poll_Config(FObjBase.PollModule.POLL_CONFIG.GENERAL, ()=> 
                    {
                        this.PopSign(0);
                    }, TimeSpan.FromMilliseconds(SIGN_DELAY_MS), true, false, this, MARKNO_DELAY0, true);
                }
                else
                {
                    mSign1ListNoJudge.Add(mSignList.Last());
                    FObjBase.PollModule.Current.Poll_Config(FObjBase.PollModule.POLL_CONFIG.GENERAL, () => 
                    {
                        this.PopSign(1);
                    }, TimeSpan.FromMilliseconds(SIGN_DELAY_MS), true, false, this, MARKNO_DELAY1, true);
                }
            }
            else
            {
                update_limit(dt, i0, isClose);
            }
        }

        /// <summary>
        /// Judges the edges one limit collected during the delay window. A single edge is processed
        /// as is. Several edges with the same start and end state count as one, the first. Opposite
        /// start and end states at least 150 ms apart give two edges, first and last. Anything
        /// shorter is treated as flicker and dropped. The list is emptied in every case.
        /// </summary>
        private void PopSign( int no )
        {
            List<LANROTEC.Thick.Blowing.IService.SignData> list;
            if (no == 0) list = mSign0ListNoJudge;
            else list = mSign1ListNoJudge;
            if (list.Count() == 0)
            {
                list.Clear();
                return;
            }
            else if (list.Count() == 1)
            {
                update_limit(list.First());
            }
            else
            {
                var first = list.First();
                var last = list.Last();
                if (first.On == last.On)
                {
                    update_limit(first);
                }
                else
                {
                    if (last.Time - first.Time >= TimeSpan.FromMilliseconds(SIGN_DELAY_MS))
                    {
                        update_limit(first);
                        update_limit(last);
                    }
                    else
                    {
                        //信号灯闪烁
                    }
                }
            }
            list.Clear();
        }

        private void update_limit( LANROTEC.Thick.Blowing.IService.SignData s)
        {
            update_limit(s.Time, s.No, s.On);
        }

        /// <summary>
        /// A virtual cell may absorb the edge. Otherwise LastLimitNo is updated and the edge goes
        /// to the state machine chosen by SignType. Parameters are refreshed after every edge,
        /// absorbed or not.
        /// </summary>
        private void update_limit( DateTime dt, int no, bool status)
        {
            //超时没信号按虚拟硬件事件处理
            if (!update_limit_virtual(dt, no, status))
            {
                LastLimitNo = no;

                switch (SignType)
                {
                    case LANROTEC.Thick.Blowing.IService.BlowingSignType.Short:
                        update_limit_short(dt, no, status); break;
                    default:
                        update_limit_long(dt, no, status); break;
                }
            }
            update_param_for_limit(dt);
        }

        /// <summary>
        /// Runs when the last cell began exactly at dt, which happens when this edge opened it or
        /// corrected it. With two or more cells, RenZiJiaPeriod becomes the travel time between
        /// cells: previous end 10:00:00 and new begin 10:05:30 give 5 min 30 s. With one cell,
        /// mDefaultTime is set one period before it. When the edge instead closed the last cell,
        /// LimitSignTime takes that cell's length.
        /// </summary>
        private void update_param_for_limit( DateTime dt )
        {
            if (mLimitList.Count() > 0 )
            {
                LANROTEC.Thick.Blowing.IService.LimitCell limitcell = mLimitList.Last();

                if (dt == limitcell.dt_begin)
                {
                    if (mLimitList.Count > 1)
                    {
                        DateTime dt_begin = mLimitList[mLimitList.Count - 1].dt_begin;
                        DateTime dt_end = mLimitList[mLimitList.Count - 2].dt_end;
                        RenZiJiaPeriod = dt_begin - dt_end;
                        TouchFilmInfoChanged(dt_end);
                    }
                    else if (mLimitList.Count == 1)
                    {
                        DateTime dt_begin = mLimitList[mLimitList.Count - 1].dt_begin;
                        mDefaultTime = dt_begin - RenZiJiaPeriod;
                        TouchFilmInfoChanged(mDefaultTime);
                    }
                }
                else if (limitcell.dt_end != DateTime.MinValue) LimitSignTime = limitcell.dt_end - limitcell.dt_begin;
            }
        }

        /// <summary>
        /// Returns true only when the edge has been absorbed into a virtual last cell. An "on" edge
        /// from the expected limit turns the cell real, with dt as its new begin and an open end.
        /// </summary>
        private bool update_limit_virtual( DateTime dt, int no, bool status )
        {
            if (mLimitList.Count() == 0) return false;

            LANROTEC.Thick.Blowing.IService.LimitCell limitcell = mLimitList.Last();
            if (!limitcell.isVirtual) return false;

            if (limitcell.no == no)
            {
                //虚拟信号正确
                if (status==false) return false;    //进端信号

                //修正虚拟信号
                limitcell.isVirtual = false;
                limitcell.dt_begin = dt;
                limitcell.dt_end = DateTime.MinValue;
                return true;
            }
            else
            {
                //虚拟信号错误
                if (mLimitList.Count() > 1)
                {
                    // A virtual cell for the wrong limit is moved to lie midway, assuming equal
                    // travel either side of one signal length. Previous end 10:00:00, real edge
                    // 10:10:04 and LimitSignTime 4 s give a period of 300 s and a cell from
                    // 10:05:00 to 10:05:04. Returning false lets the real edge be processed
                    // normally.
                    DateTime dtPastEnd = mLimitList[mLimitList.Count - 2].dt_end;
                    RenZiJiaPeriod = TimeSpan.FromTicks((dt - dtPastEnd - LimitSignTime).Ticks / 2);
                    limitcell.dt_begin = dtPastEnd + RenZiJiaPeriod;
                    limitcell.dt_end = limitcell.dt_begin + LimitSignTime;
                }
                return false;
            }
        }

        /// <summary>
        /// State machine for short signals, where each cell records an on edge (dt_begin) and an
        /// off edge (dt_end). A double cell has two pulses: dt_mid is the first off edge and dt_end
        /// the second on edge. Whenever the sequence cannot be explained, the list restarts with a
        /// single new cell or is emptied, but RotationCnt keeps counting across restarts.
        /// </summary>
        private void update_limit_short(DateTime dt, int no, bool status)
        {
            if (status)
            {
                // No cells yet: the on edge starts the first cell.
                if (mLimitList.Count > 0)
                {
                    LANROTEC.Thick.Blowing.IService.LimitCell limitcell = mLimitList.Last();
                    if (limitcell.no == no)
                    {
                        // Second on edge of a double cell closes it, and its begin-to-end span
                        // becomes LimitSignTime.
                        if (limitcell.isDouble)
                        {
                            limitcell.dt_end = dt;
                            LimitSignTime = limitcell.dt_end - limitcell.dt_begin;
                        }
                        else
                        {
                            // On twice with no off edge in between: the history is discarded and a
                            // fresh cell starts.
                            if (limitcell.dt_end == DateTime.MinValue)
                            {
                                mLimitList.Clear();
                                mLimitList.RAdd(new LANROTEC.Thick.Blowing.IService.LimitCell()
                                {
                                    dt_begin = dt,
                                    no = no,
                                    isDouble = ((no == 0) ? IsSign0Double : IsSign1Double)
                                });
                                ++RotationCnt;
                            }
                            else
                            {
                                // A repeat from the same limit within 30 s of its off edge is
                                // taken as the second pulse of a double signal, and the per-limit
                                // double flag is updated for later cells.
                                if (dt - limitcell.dt_end < TimeSpan.FromSeconds(30))
                                {
                                    limitcell.isDouble = true;
                                    if (limitcell.no == 0) IsSign0Double = limitcell.isDouble; else IsSign1Double = limitcell.isDouble;
                                    limitcell.dt_mid = limitcell.dt_end;
                                    limitcell.dt_end = dt;
                                }
                                else
                                {
                                    mLimitList.Clear();
                                    mLimitList.RAdd(new LANROTEC.Thick.Blowing.IService.LimitCell()
                                    {
                                        dt_begin = dt,
                                        no = no,
                                        isDouble = ((no == 0) ? IsSign0Double : IsSign1Double)
                                    });
                                    ++RotationCnt;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The other limit came on while the last cell is still open.
                        if (limitcell.dt_end == DateTime.MinValue)
                        {
                          if (limitcell.isDouble)
                            {
                                // A double cell that saw only its first pulse is demoted to
                                // single, ending at that pulse's off edge. No cell is added for
                                // the new edge in this case.
                                if (limitcell.dt_mid != DateTime.MinValue)
                                {
                                    limitcell.isDouble = false;
                                    if (limitcell.no == 0) IsSign0Double = limitcell.isDouble; else IsSign1Double = limitcell.isDouble;
                                    limitcell.dt_end = limitcell.dt_mid;
                                    limitcell.dt_mid = DateTime.MinValue;
                                }
                                else
                                {
                                    mLimitList.Clear();
                                    mLimitList.RAdd(new LANROTEC.Thick.Blowing.IService.LimitCell()
                                    {
                                        dt_begin = dt,
                                        no = no,
                                        isDouble = ((no == 0) ? IsSign0Double : IsSign1Double)
                                    });
                                    ++RotationCnt;
                                }
                            }
                            else
                            {
                                mLimitList.Clear();
                                mLimitList.RAdd(new LANROTEC.Thick.Blowing.IService.LimitCell()
                                {
                                    dt_begin = dt,
                                    no = no,
                                    isDouble = ((no == 0) ? IsSign0Double : IsSign1Double)
                                });
                                ++RotationCnt;
                            }
                        }
                        else
                        {
                            // Normal alternation: the last cell is complete and the other limit
                            // starts a new one.
                            mLimitList.RAdd(new LANROTEC.Thick.Blowing.IService.LimitCell()
                            {
                                dt_begin = dt,
                                no = no,
                                isDouble = ((no == 0) ? IsSign0Double : IsSign1Double)
                            });
                            ++RotationCnt;
                        }
                    }
                }
                else
                {
                    mLimitList.RAdd(new LANROTEC.Thick.Blowing.IService.LimitCell()
                    {
                        dt_begin = dt,
                        no = no,
                        isDouble = ((no == 0) ? IsSign0Double : IsSign1Double)
                    });
                    ++RotationCnt;
                }
            }
            else
            {
                // Off edges only complete cells and never create one; an off edge with no cells is
                // ignored.
                if (mLimitList.Count > 0)
                {
                    LANROTEC.Thick.Blowing.IService.LimitCell limitcell = mLimitList.Last();
                    if (limitcell.no == no)
                    {
                        // The first off edge of a double cell fills dt_mid. A second off edge
                        // arriving before the second on edge empties the list.
                        if (limitcell.isDouble)
                        {
                            if (limitcell.dt_mid == DateTime.MinValue)
                            {
                                limitcell.dt_mid = dt;
                            }
                            else
                            {
                                if (limitcell.dt_end == DateTime.MinValue)
                                {
                                    mLimitList.Clear();
                                }
                            }
                        }
                        else
                        {
                            // Ends a single cell. A second off edge, or an off edge from the other
                            // limit, empties the list.
                            if (limitcell.dt_end == DateTime.MinValue)
                            {
                                limitcell.dt_end = dt;
                            }
                            else
                            {
                                mLimitList.Clear();
                            }
                        }
                    }
                    else
                    {
                        mLimitList.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// State machine for long signals: off edges are ignored, and each on edge adds a cell
        /// whose end is estimated as begin + LimitSignTime. The same limit firing twice in a row
        /// discards the history before the new cell is added.
        /// </summary>
        private void update_limit_long(DateTime dt, int no, bool status)
        {
            if (status)
            {
                if (mLimitList.Count > 0)
                {
                    LANROTEC.Thick.Blowing.IService.LimitCell limitcell = mLimitList.Last();
                    if (limitcell.no == no)
                    {
                        mLimitList.Clear();
                    }
                }
                mLimitList.RAdd(new LANROTEC.Thick.Blowing.IService.LimitCell()
                {
                    no = no,
                    dt_begin = dt,
                    dt_end = dt + LimitSignTime
                });
                ++RotationCnt;
            }
        }

        /// <summary>
        /// Only a roll edge to the on state (bit cleared) adds a pulse. Each new pulse may make
        /// queued film-info times computable, so the queue is drained again.
        /// </summary>
        private void update_roll(BriveNia.IStatusChangedEventArgs e)
        {
            if (!Misc.MyBase.CHECKBIT(e.IChanged, Roll_bit - 1)) return;
            bool isClose = !Misc.MyBase.CHECKBIT(e.IStatus, Roll_bit - 1);
            DateTime dt = e.Time;
            if (isClose)
            {
                mRollList.RAdd(new LANROTEC.Thick.Blowing.IService.RollCell() { dt = dt });
                TouchFilmInfoChanged();
            }
        }

        private void flyad_IStatusChangedEvent(object sender, BriveNia.IStatusChangedEventArgs e)
        {
            update_limit(e);
            update_roll(e);
        }

        /// <summary>
        /// The order matters: virtual cells are added and double cells settled before the angle is
        /// computed, and the stop checks run before velocity is recomputed from the lists they may
        /// clear.
        /// </summary>
        private void OnPoll()
        {
            if( IsLackSignMode ) OnPoll_Virtual();
            OnPoll_checkDouble();
            OnPoll_checkRVelocity();
            OnPoll_updateRV();

            OnPoll_checkFilmV();
            OnPoll_updateFilmV();
        }

        /// <summary>
        /// Adds a virtual cell for the opposite limit when a completed real cell has had no
        /// successor for RenZiJiaPeriod plus 20 s. With end 10:00:00 and a 5 min period, a poll at
        /// 10:05:21 adds a cell starting at 10:05:00. Because a virtual last cell fails the
        /// isVirtual test, at most one is added before the next real edge.
        /// </summary>
        private void OnPoll_Virtual()
        {
            DateTime dt = DateTime.Now;
            if( mLimitList.Count > 0 )
            {
                LANROTEC.Thick.Blowing.IService.LimitCell limitcell = mLimitList.Last();
                if (!limitcell.isVirtual)
                {
                    if (limitcell.dt_end != DateTime.MinValue)
                    {
                        if (dt - limitcell.dt_end > TimeSpan.FromSeconds(RenZiJiaPeriod.TotalSeconds+20))
                        {
                            int no = limitcell.no == 0 ? 1 : 0;
                            DateTime begin = limitcell.dt_end + RenZiJiaPeriod;
                            mLimitList.RAdd(new LANROTEC.Thick.Blowing.IService.LimitCell()
                            {
                                no = no,
                                dt_begin = begin,
                                dt_end = begin + LimitSignTime,
                                isVirtual = true
                            });
                            ++RotationCnt;
                            LastLimitNo = no;
                            // begin equals the new cell's dt_begin, so this recomputes
                            // RenZiJiaPeriod and raises the film-info event as a real edge would.
                            update_param_for_limit(begin);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A double cell still waiting for its second pulse 30 s after it began is turned back into
        /// a single cell that ends at its first off edge, and the per-limit flag follows.
        /// </summary>
        private void OnPoll_checkDouble()
        {
            if( mLimitList.Count > 0 )
            {
                LANROTEC.Thick.Blowing.IService.LimitCell limitcell = mLimitList.Last();
                if( limitcell.isDouble )
                {
                    if (limitcell.dt_end == DateTime.MinValue)
                    {
                        if (DateTime.Now - limitcell.dt_begin > TimeSpan.FromSeconds(30))
                        {
                            limitcell.isDouble = false;
                            if (limitcell.no == 0) IsSign0Double = limitcell.isDouble; else IsSign1Double = limitcell.isDouble;
                            limitcell.dt_end = limitcell.dt_mid;
                            limitcell.dt_mid = DateTime.MinValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PastTime is measured from the last cell's end, or from its begin while it is open, or
        /// from mDefaultTime with no cells. More than 25 min without a limit resets everything
        /// through Clear.
        /// </summary>
        private void OnPoll_checkRVelocity()
        {
            DateTime dt_lastLimitCell = mDefaultTime;
            if (mLimitList.Count > 0)
            {
                LANROTEC.Thick.Blowing.IService.LimitCell limitcell = mLimitList.Last();
                if (limitcell.dt_end != DateTime.MinValue) dt_lastLimitCell = limitcell.dt_end; else dt_lastLimitCell = limitcell.dt_begin;
            }

            PastTime = DateTime.Now - dt_lastLimitCell;
            //confirm no rotation and clear position
            if (PastTime > TimeSpan.FromMinutes(25))
            {
                Clear();
            }
        }

        /// <summary>
        /// Current angle from the limit model; modifyparam false means an overdue traverse is held
        /// at the far limit instead of lengthening RenZiJiaPeriod.
        /// </summary>
        private void OnPoll_updateRV()
        {
            double angle;
            Misc.DIRECTION direction;
            int rotationCntTmp;
            bool inCV;
            LimitListSearch(DateTime.Now, false, out angle, out direction, out rotationCntTmp, out inCV);
            Angle = angle;
            Direction = direction;
        }

        /// <summary>
        /// Needs at least two roll pulses. The velocity is averaged over up to the last five
        /// pulses, which is four intervals.
        /// </summary>
        private void OnPoll_updateFilmV()
        {
            if (mRollList.Count > 1)
            {
                DateTime dtLast = mRollList[mRollList.Count - 1].dt;

                int cnt = 5;
                if (cnt > mRollList.Count) cnt = mRollList.Count;
                DateTime dtBegin = mRollList[mRollList.Count - cnt].dt;
                DateTime dtBefore = mRollList[mRollList.Count - cnt + 1].dt;
                // Mean interval over the window. With 5 pulses at 0, 6, 12, 18 and 24 s it is 6 s.
                var fcellTimeSpan = TimeSpan.FromTicks((dtLast - dtBegin).Ticks / (cnt - 1));
                // Mean interval as if a pulse arrived now: from the second pulse of the window to
                // now, split over the same number of intervals, so it grows while no pulse
                // arrives.
                var nowTimeSpan = TimeSpan.FromTicks((DateTime.Now - dtBefore).Ticks / (cnt - 1));
                TimeSpan timespan;
                // The now-based interval is used only once it exceeds twice the mean, so velocity
                // falls toward zero when the roll slows or stops, without jitter between pulses.
                if (nowTimeSpan > fcellTimeSpan + fcellTimeSpan)
                {
                    timespan = nowTimeSpan;
                }
                else
                {
                    timespan = fcellTimeSpan;
                }
                // With RollPerimeter in millimetres this gives metres per minute: 314 mm per 0.1
                // min is 3.14 m/min.
                FilmVelocity = RollPerimeter / 1000 / timespan.TotalMinutes;

                // Span of roll history held, from the oldest pulse kept to now.
                BufTotalTime = DateTime.Now - mRollList[0].dt;
            }
        }

        /// <summary>
        /// A gap of more than one minute since the last roll pulse resets all state.
        /// </summary>
        private void OnPoll_checkFilmV()
        {
            if (mRollList.Count > 0)
            {
                DateTime dtLast = mRollList[mRollList.Count - 1].dt;
                if ((DateTime.Now - dtLast).TotalMinutes > 1)
                {
                    Clear();
                }
            }
        }

        /// <summary>
        /// Resets the limit and roll models, velocity, period and signal length, and restarts
        /// RotationCnt at 0. mSignList and the pending filter lists are left untouched. Subscribers
        /// to ClearEvent are told afterwards.
        /// </summary>
        public void Clear()
        {
            mLimitList.Clear();
            mRollList.Clear();
            mDefaultTime = DateTime.Now;
            FilmVelocity = 0;
            RenZiJiaPeriod = DefaultRPeriod;
            RotationCnt = 0;
            LimitSignTime = TimeSpan.FromSeconds(4);
            BufTotalTime = TimeSpan.Zero;
            if(ClearEvent!=null)
            {
                ClearEvent(this);
            }
        }
        public double RAngle { get; set; }
        public TimeSpan DefaultRPeriod { get; set; }

        public bool IsSign0Double { get; set; }
        public bool IsSign1Double { get; set; }
        public LANROTEC.Thick.Blowing.IService.BlowingSignType SignType { get; set; } = LANROTEC.Thick.Blowing.IService.BlowingSignType.Short;
        /// <summary>
        /// Length of one limit signal. It is measured from real cells and used to size virtual and
        /// long-mode cells.
        /// </summary>
        public TimeSpan LimitSignTime { get; set; }
        public Double FilmLength { get; set; }
        public double RollPerimeter { get; set; }
        public bool IsSignFilter { get; set; }
        public bool IsLackSignMode { get; set; }
        public bool Is3D { get; set; }
        public double Angle { get; set; }
        public Misc.DIRECTION Direction { get; set; }
        /// <summary>
        /// Counts every cell added since the last Clear, including virtual ones, and goes on
        /// counting when the limit list restarts.
        /// </summary>
        public virtual int RotationCnt { get; protected set; }
        public int LastLimitNo { get; set; }
        public TimeSpan PastTime { get; set; }
        public double FilmVelocity { get; set; }
        /// <summary>
        /// Travel time between the end of one limit cell and the begin of the next, used to
        /// interpolate the frame angle and to place virtual cells.
        /// </summary>
        public TimeSpan RenZiJiaPeriod { get; set; }
        public TimeSpan BufTotalTime { get; set; }

        /// <summary>
        /// Returns FilmLength plus an angle-dependent offset from the 3D table, or plain FilmLength
        /// with no table. The angle is shifted by RAngle/2 so the range -RAngle/2..RAngle/2 maps
        /// onto the table. With RAngle 360, 36 entries and angle 0, the index is 18.
        /// </summary>
        private double GetFilmLength3D(double angle)
        {
            if (mFilmLength3D == null || mFilmLength3D.Count() == 0) return FilmLength;

            angle += RAngle / 2;
            //angle除以RAngle 是一个大于0 小于1的比例系数
            //mFilmLength3D.Count()是一个大于0的整数
            //这两者相乘后就是1道 3D薄膜长度的索引值
            int midx = (int)(mFilmLength3D.Count() * angle / RAngle);
            // Clamping keeps angles beyond the swing range on the first or last table entry.
            if (midx < 0) midx = 0; else if (midx >= mFilmLength3D.Count()) midx = mFilmLength3D.Count() - 1;
            return FilmLength + mFilmLength3D[midx];
        }

        /// <summary>
        /// Uses the frame angle at dt, obtained from GetAngle with a zero offset, as the angle for
        /// the table lookup.
        /// </summary>
        private double GetFilmLength3D( DateTime dt )
        {
            double angle1, angle2;
            Misc.DIRECTION direction;
            int rotationCnt;
            bool inCV;
            GetAngle(0, dt, out angle1, out angle2, out direction, out rotationCnt, out inCV);
            // GetAngle reports 0..360, while the table lookup expects angles centred on zero, so
            // 300 becomes -60.
            if (angle1 > 180) angle1 -= 360;
            return GetFilmLength3D(angle1);
        }

        public enum GetLimitTimeResult
        {
            OK, NOEXIST, ISFURTURE
        }

        /// <summary>
        /// Finds when film that was at the frame when cell rotationcnt began has moved filmlength
        /// metres further. NOEXIST covers rotations already dropped from the list and an empty
        /// count. ISFURTURE covers rotations not yet reached and targets beyond the newest roll
        /// pulse. An extrapolated result (-1) is reported as OK.
        /// </summary>
        public GetLimitTimeResult GetLimitTime(int rotationcnt, double filmlength, out DateTime timeOfFilmLength)
        {
            timeOfFilmLength = DateTime.MinValue;
            int idx = RotationCntToLimitIndex(rotationcnt);
            if (idx < 0) return GetLimitTimeResult.NOEXIST;
            else if (idx >= mLimitList.Count()) return GetLimitTimeResult.ISFURTURE;
            else
            {
                DateTime dt = mLimitList[idx].dt_begin;
                int ret = GetFuture(dt, filmlength, out timeOfFilmLength);
                if (ret == 1) return GetLimitTimeResult.ISFURTURE;
                return GetLimitTimeResult.OK;
            }
        }

        public class FilmInfo 
        {
            public double angle1;
            public double angle2;
            public Misc.DIRECTION direction;
            public double filmVelocity;
            public int rotationCnt;
            public bool inCV;
        }

        /// <summary>
        /// In 3D mode the film length is looked up from the frame angle at dt itself, not at the
        /// earlier time GetAgo later finds.
        /// </summary>
        public int GetFilmInfo(out FilmInfo filminfo,  DateTime dt, double filmWidth, double filmPosH)
        {
            double filmLen = FilmLength;
            if (Is3D) filmLen = GetFilmLength3D(dt);
            return GetFilmInfo(out filminfo, dt, filmWidth, filmPosH, filmLen);
        }

        /// <summary>
        /// filmPosH / filmWidth scaled to 0..180 degrees: 250 of 1000 gives 45. Positions outside
        /// that range return -1 and leave filminfo null. Returns GetAgo's result, where 1 means no
        /// answer and 0 or -1 mean filminfo is filled.
        /// </summary>
        private int GetFilmInfo(out FilmInfo filminfo, DateTime dt, double filmWidth, double filmPosH, double filmLen)
        {
            filminfo = null;
            double angle0 = (filmPosH / filmWidth) * 180;
            if (angle0 < 0 || angle0 > 180)
            {
                return -1;
            }

            DateTime dtago;
            double velocity;
            int ret = GetAgo(dt, filmLen, out dtago, out velocity);
            if (ret == 1) return ret;

            double angle1, angle2;
            Misc.DIRECTION direction;
            int rotationCnt;
            bool inCV;
            GetAngle(angle0, dtago, out angle1, out angle2, out direction, out rotationCnt, out inCV);
            filminfo = new FilmInfo()
            {
                angle1 = angle1,
                angle2 = angle2,
                filmVelocity = velocity,
                direction = direction,
                rotationCnt = rotationCnt,
                inCV = inCV
            };
            return ret;
        }

        /**
         * 返回：0，成功
         *       1，出错
         */
        private int GetAgo(DateTime dt, out DateTime ago_dt, out double ago_velocity)
        {
            return GetAgo(dt, FilmLength, out ago_dt, out ago_velocity);
        }

        /// <summary>
        /// Maps dt to a roll position, goes back filmlength metres (times 1000, matching the
        /// millimetre perimeter), and converts that position back to a time. Only result 1 from the
        /// index search stops early. A -1 result leaves idx at 0, so the first roll interval is
        /// used for extrapolation.
        /// </summary>
        private int GetAgo(DateTime dt, double filmlength, out DateTime ago_dt, out double ago_velocity)
        {
            ago_dt = DateTime.MinValue;
            ago_velocity = 0;
            int idx;
            int ret = RollList_FindIndex(dt, out idx);
            if (ret == 1)
            {
                return ret;
            }

            double filmposition = RollList_GetPosition(idx, dt);
            filmposition -= (filmlength * 1000);

            ret = RollList_GetDateTime(out idx, filmposition, out ago_dt);

            // The velocity reported is that of the roll interval in which the earlier time falls.
            ago_velocity = RollList_GetVelocity(idx);
            return ret;
        }

        /**
         * 返回：0，成功
         *       1，出错
         */
        private int GetFuture(DateTime dt, out DateTime dt_future)
        {
            return GetFuture(dt, FilmLength, out dt_future);
        }

        /**
         * 返回：0，成功
         *       1，出错
         */
        private int GetFuture(DateTime dt, double filmlength, out DateTime dt_future)
        {
            dt_future = DateTime.MinValue;

            double filmposition;
            int idx;
            int ret = RollList_FindIndex(dt, out idx);

            //-1等于在首截位置 未完全进去 按0处理
            if (ret == -1) filmposition = RollList_GetPosition(0, dt);
            //0为正常标志
            else if (ret == 0) filmposition = RollList_GetPosition(idx, dt);
            else return ret;
            filmposition += (filmlength * 1000);

            return RollList_GetDateTime(out idx, filmposition, out dt_future);
        }

        /// <summary>
        /// Interpolates the angle linearly over a traverse of RAngle degrees. From limit 0 the
        /// angle rises from -RAngle/2 (TP_LEFT); from limit 1 it falls from +RAngle/2 (TP_RIGHT).
        /// With RAngle 337 and a quarter of the traverse done from limit 0, the angle is -168.5 +
        /// 84.25 = -84.25.
        /// </summary>
        private void LimitListCal_ConstantVelocity( DateTime dtEnd, DateTime dtStart, int noStart, DateTime dt, out double angle, out Misc.DIRECTION direction )
        {
            TimeSpan passTimeSpan = dt - dtStart;
            TimeSpan totalTimeSpan = dtEnd - dtStart;

            angle = RAngle * passTimeSpan.Ticks / totalTimeSpan.Ticks;
            if (noStart == 0)
            {
                angle = -RAngle / 2 + angle;
                direction = Misc.DIRECTION.TP_LEFT;
            }
            else
            {
                angle = RAngle / 2 - angle;
                direction = Misc.DIRECTION.TP_RIGHT;
            }
        }

        /// <summary>
        /// Chooses the start and end times for the interpolation from where dt falls in the limit
        /// list. Inside a limit signal the angle is the fixed limit angle and inCV is false;
        /// otherwise inCV is true.
        /// </summary>
        private void LimitListSearch(DateTime dt, bool modifyparam, out double angle, out Misc.DIRECTION direction, out int rotationCnt, out bool inCV)
        {
            int idx;
            var result = LimitList_FindIndex(dt, out idx);
            switch (result)
            {
                case ListFindIndexResult.Future:
                    {
                        // A query before the reference time moves the reference 10 s before the
                        // query, so the elapsed time stays non-negative.
                        if (dt < mDefaultTime) mDefaultTime = dt-TimeSpan.FromSeconds(10);

                        DateTime dtLimitCell;
                        int noNext;
                        if (mLimitList.Count == 0)
                        {
                            dtLimitCell = mDefaultTime;
                            noNext = 0;
                        }
                        else
                        {
                            dtLimitCell = mLimitList[idx].dt_end;
                            noNext = mLimitList[idx].no;
                        }

                        // With an empty list idx stays 0, so the reported rotation is
                        // LimitIndexToRotationCnt(0), which is 0 while RotationCnt is 0.
                        rotationCnt = LimitIndexToRotationCnt(idx);

                        // Past the expected arrival at the other limit: with modifyparam the
                        // period is stretched to the elapsed time plus 10 s; without it dt is
                        // clamped, so the angle stops at the far limit.
                        if (dt > dtLimitCell + RenZiJiaPeriod)
                        {
                            if (modifyparam)
                            {
                                RenZiJiaPeriod = dt - dtLimitCell + TimeSpan.FromSeconds(10);
                            }
                            else
                            {
                                dt = dtLimitCell + RenZiJiaPeriod;  //截住时间！
                            }
                        }

                        inCV = true;

                        DateTime dtPastEnd = dtLimitCell + RenZiJiaPeriod;
                        LimitListCal_ConstantVelocity(dtPastEnd, dtLimitCell, noNext, dt, out angle, out direction);
                    }
                    break;
                // dt lies between two known cells, so the real end and next begin bound the
                // traverse.
                case ListFindIndexResult.BetweenCells:
                    {
                        DateTime dtLimitCell = mLimitList[idx].dt_end;
                        DateTime dtPastEnd = mLimitList[idx + 1].dt_begin;
                        int noNext = mLimitList[idx].no;

                        rotationCnt = LimitIndexToRotationCnt(idx);

                        inCV = true;

                        LimitListCal_ConstantVelocity(dtPastEnd, dtLimitCell, noNext, dt, out angle, out direction);
                    }
                    break;
                // dt lies before the first cell: the traverse runs from mDefaultTime toward that
                // cell, so it started from the opposite limit.
                case ListFindIndexResult.Past:
                    {
                        DateTime dtLimitCell = mDefaultTime;
                        DateTime dtPastEnd = mLimitList[0].dt_begin;
                        int noNext = mLimitList[0].no == 0 ? 1 : 0;

                        rotationCnt = LimitIndexToRotationCnt(-1);

                        inCV = true;

                        LimitListCal_ConstantVelocity(dtPastEnd, dtLimitCell, noNext, dt, out angle, out direction);
                    }
                    break;
                default:
                    {
                        /*
                         * 1，完全处于一个周期内
                         * 2，可能处于一个没有完全分出去的周期内
                         */

                        inCV = false;

                        // Covers InCell and MaybeInCell, where the frame is at a limit.
                        int no = mLimitList[idx].no;
                        rotationCnt = LimitIndexToRotationCnt(idx);
                        if (no == 0)
                        {
                            angle = -RAngle / 2;
                            direction = Misc.DIRECTION.TP_LEFT;
                        }
                        else
                        {
                            angle = RAngle / 2;
                            direction = Misc.DIRECTION.TP_RIGHT;
                        }
                    }
                    break;
            }
        }

        /**
         * idx in blowing roll list
         * dt0 index in blowing roll list
         * dt1, index + 1 in blowing roll list
         * return (f0 + (f1 - f0) * (dt - dt0) / (dt1 - dt0))
         */
        private double RollList_GetPosition(int idx, DateTime dt)
        {
            DateTime dt1 = mRollList[idx + 1].dt;
            double f1 = (idx + 1) * RollPerimeter;
            DateTime dt0 = mRollList[idx].dt;
            double f0 = idx * RollPerimeter;

            // Positions are multiples of RollPerimeter at each pulse. With 314 mm and dt halfway
            // between pulses 1 and 2, this gives 471. It also extrapolates when dt lies outside
            // the interval.
            return (f1 - f0) * (dt - dt0).Ticks / (dt1 - dt0).Ticks + f0;
        }

        /**
         * idx in blowing roll list
         * return RollPerimeter/1000/(dt1-dt0) (m/min)
         */
        private double RollList_GetVelocity(int idx)
        {
            // Speed of one roll interval, which needs entries idx and idx + 1.
            DateTime dt = mRollList[idx + 1].dt;
            DateTime _dt = mRollList[idx].dt;
        
            return RollPerimeter / 1000 / dt.Subtract(_dt).TotalMinutes;
        }

        /**
         * idx in blowing roll list
         * position need in this roll scope
         * return ((position-f0)/(f1-f0))*(dt1-dt0)+dt0
         */
        private DateTime RollList_GetDateTime(int idx, double position)
        {
                // Inverse of RollList_GetPosition inside interval idx; positions outside it are
                // extrapolated along the same line.
                DateTime dt1 = mRollList[idx + 1].dt;
                double f1 = (idx + 1) * RollPerimeter;
                DateTime dt0 = mRollList[idx].dt;
                double f0 = idx * RollPerimeter;

                return dt0.Add(new TimeSpan((long)((dt1 - dt0).Ticks * (position - f0) / (f1 - f0))));
        }

        /**  int RollList_GetDateTime( out int idx, double position, out DateTime dt )
        * return [0：正常，1：缓冲信号数量为0 或 目标超出最新区间，无法计算，-1：目标在最老区间之前，按首个区间推算]
        */
        private int RollList_GetDateTime(out int idx, double position, out DateTime dt)
        {
            idx = 0;
            dt = DateTime.MinValue;

            if (mRollList.Count == 0) return 1;

            // Scans from the newest interval down for the first pulse at or below the position.
            // With RollPerimeter 314 and 5 pulses, position 700 lands in interval 2 (628..942) and
            // returns 0, while 1300 reaches the newest pulse and returns 1. Positions under one
            // perimeter, including those inside the first interval, fall through to interval 0 and
            // return -1.
            for (int i = mRollList.Count - 1; i > 0; --i)
            {
                if (position >= i * RollPerimeter)
                {
                    idx = i;
                    if (i == mRollList.Count - 1) return 1;

                    dt = RollList_GetDateTime(i, position);
                    return 0;
                }
            }

            idx = 0;
            dt = RollList_GetDateTime(0, position);
            return -1;
        }

        /**
         * return index in blowing_cell_list closer to dt
         * return [0：正常，1：列表数据不足 或 dt 不早于最后一个数据，-1：列表内没有数据比dt小等]
         */
        private int RollList_FindIndex( DateTime dt, out int index)
        {
            // Fewer than two pulses leaves no interval to interpolate in, so the result is 1.
            index = 0;
            if (mRollList.Count > 1)
            {
                for (int i = mRollList.Count - 1; i >= 0; --i)
                {
                    if (dt >= mRollList[i].dt)
                    {
                        // dt at or after the newest pulse has no closing pulse yet, so 1 is
                        // returned with index at the newest entry.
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
                // dt before every pulse: -1 with index 0, so callers can extrapolate from the
                // first interval.
                return -1;
            }
            return 1;
        }

        private enum DTSTATUS
        {
            Future, Past, Normal, Swap
        }

        /// <summary>
        /// Where a time lies relative to the limit cells, as classified by LimitList_FindIndex and
        /// used by LimitListSearch.
        /// </summary>
        private enum ListFindIndexResult
        {
            Future, InCell, MaybeInCell, BetweenCells, Past
        }

        /**
         * return index in blowing_limit_cell_list closer to dt
         */
        private ListFindIndexResult LimitList_FindIndex( DateTime dt, out int index )
        {
            // Scans from the newest cell for the first one that began at or before dt. An open
            // cell gives MaybeInCell, and dt up to its end gives InCell. After the newest
            // completed cell, or with no cells, it is Future; after an older cell it is
            // BetweenCells; before all cells it is Past.
            index = 0;
            if (mLimitList.Count > 0)
            {
                for (int i = mLimitList.Count - 1; i >= 0; --i)
                {
                    LANROTEC.Thick.Blowing.IService.LimitCell cell = mLimitList[i];
                    if (dt >= cell.dt_begin)
                    {
                        index = i;
                        if (cell.dt_end == DateTime.MinValue)
                        {
                            return ListFindIndexResult.MaybeInCell;
                        }
                        else if (dt <= mLimitList[i].dt_end)
                        {
                            return ListFindIndexResult.InCell;
                        }
                        else if (i == mLimitList.Count - 1)
                        {
                            return ListFindIndexResult.Future;
                        }

                        return ListFindIndexResult.BetweenCells;
                    }
                }
                return ListFindIndexResult.Past;
            }
            return ListFindIndexResult.Future;
        }

        /**
         * 启动方向为起点，各转一周，得出两个角度值
         * 正方向为逆时针
         * angle 0-360度之间
         * 返回 false，则出错
         */
        private bool GetAngle(double angle, DateTime dt, out double angle0, out double angle1, out Misc.DIRECTION direction, out int rotationCnt, out bool inCV)
        {
            angle0 = 0;
            angle1 = 0;
            direction = Misc.DIRECTION.TP_LEFT;
            rotationCnt = 0;
            inCV = true;
            // Offsets outside 0..180 return false with zeroed outputs.
            if (angle > 180 || angle < 0)
            {
                return false;
            }

            // The second value is the mirror point 360 - angle. Both get the frame angle added and
            // are wrapped into 0..360. Offset 45 with frame angle -84 gives 321 and 231.
            double angleOwn = 360 - angle;
            double angleOfFilmPosition;
            LimitListSearch(dt, false, out angleOfFilmPosition, out direction, out rotationCnt, out inCV);     //在这里确定

            angle += angleOfFilmPosition;
            if (angle >= 360) angle -= 360;
            else if (angle < 0) angle += 360;
            angleOwn += angleOfFilmPosition;
            if (angleOwn >= 360) angleOwn -= 360;
            else if (angleOwn < 0) angleOwn += 360;

            //做ZFF等计算需要使用第一点
            angle0 = angle;
            angle1 = angleOwn;

            return true;
        }

        /// <summary>
        /// Persisting is all Apply does; the properties are already live.
        /// </summary>
        public void Apply()
        {
            Save();
        }

        public event FilmInfoChangedEventHandler FilmInfoChangedEvent;
        public delegate void FilmInfoChangedEventHandler(object sender, FilmInfoChangedEventArgs e);
        /// <summary>
        /// Time is the projected moment from TouchFilmInfoChanged, when film that was at the
        /// changed limit time has moved FilmLength further.
        /// </summary>
        public class FilmInfoChangedEventArgs : EventArgs
        {
            public FilmInfoChangedEventArgs(DateTime time)
            {
                Time = time;
            }
            public DateTime Time { get; set; }
        }

        public event ClearEventHandler ClearEvent;
        public delegate void ClearEventHandler( object sender );

        public void Dispose()
        {
            Clear();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The 3D table is loaded first. Without a settings file, the object from
        /// Update.BlowingDetect.ToJsonDb is mapped in instead. Returns false on a read or parse
        /// failure or on a null fallback, leaving current values in place.
        /// </summary>
        public bool Load()
        {
            LoadFilmLength3D();

            bool ret;
            if (System.IO.File.Exists(file_path))
            {
                try
                {
                    string filecontent = System.IO.File.ReadAllText(file_path);
                    var jsondb = Newtonsoft.Json.JsonConvert.DeserializeObject<BlowingDetectJsonDb>(filecontent);
                    BlowingDetectJsonDb.Mapper.Map(jsondb, this);
                    ret = true;
                }
                catch
                {
                    ret = false;
                }
            }
            else
            {
                var jsondb = LANROTEC.Thick.Blowing.Server.Update.BlowingDetect.ToJsonDb();
                if (jsondb == null) ret = false;
                else
                {
                    BlowingDetectJsonDb.Mapper.Map(jsondb, this);
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Maps the properties into BlowingDetectJsonDb and writes indented JSON. Failures are
        /// swallowed, so a failed write leaves the old file unchanged or partly written without
        /// notice.
        /// </summary>
        public void Save()
        {
            try
            {
                var jsondb = BlowingDetectJsonDb.Mapper.Map<BlowingDetectJsonDb>(this);
                var filecontent = Newtonsoft.Json.JsonConvert.SerializeObject(jsondb, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(file_path, filecontent);
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Per-angle film length offsets added to FilmLength in 3D mode; empty or null means no
        /// offset.
        /// </summary>
        private List<double> mFilmLength3D = new List<double>();

        /// <summary>
        /// An absent or unreadable file keeps the current table.
        /// </summary>
        private void LoadFilmLength3D()
        {
            try
            {
                if (System.IO.File.Exists(file_path_filmlength3d))
                {
                    string filecontent = System.IO.File.ReadAllText(file_path_filmlength3d);
                    mFilmLength3D = Newtonsoft.Json.JsonConvert.DeserializeObject<List<double>>(filecontent);
                }
            }
            catch
            {
                ;
            }
        }

        private void SaveFilmLength3D()
        {
            try
            {
                System.IO.File.WriteAllText(file_path_filmlength3d, Newtonsoft.Json.JsonConvert.SerializeObject(mFilmLength3D, Newtonsoft.Json.Formatting.Indented));
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Hands the live table list to the callback, not a copy.
        /// </summary>
        public void GetFilmLength3D(FObjBase.AsyncCBHandler asyncDelegate, object asyncContext)
        {
            var resp = new LANROTEC.Thick.Blowing.IService.GetFilmLength3DReponse();
            resp.datas = mFilmLength3D;
            asyncDelegate(asyncContext, resp);
        }

        /// <summary>
        /// Stores the caller's list itself and writes it to file_path_filmlength3d.
        /// </summary>
        public void SetFilmLength3D(List<double> data)
        {
            mFilmLength3D = data;
            SaveFilmLength3D();
        }

        /// <summary>
        /// Both stay -1 until the first limit edge is recorded.
        /// </summary>
        public int FirstSignBM { get; protected set; } = -1;
        public int LastSignBM{ get; protected set; } = -1;

        public void GetSignList(FObjBase.AsyncCBHandler asyncDelegate, object asyncContext)
        {
            var resp = new LANROTEC.Thick.Blowing.IService.GetSignListReponse();
            resp.datas = mSignList;
            asyncDelegate(asyncContext, resp);
        }

        /// <summary>
        /// Returns only signs timed at or after begin.
        /// </summary>
        public void GetSignList(DateTime begin, FObjBase.AsyncCBHandler asyncDelegate, object asyncContext)
        {
            var resp = new LANROTEC.Thick.Blowing.IService.GetSignListReponse();
            resp.datas = mSignList.FindAll(r => r.Time >= begin);
            asyncDelegate(asyncContext, resp);
        }

        /// <summary>
        /// Returns roll pulses at or after begin.
        /// </summary>
        public void GetRollList(DateTime begin, FObjBase.AsyncCBHandler asyncDelegate, object asyncContext)
        {
            var resp = new LANROTEC.Thick.Blowing.IService.GetRollListReponse();
            resp.datas = mRollList.FindAll(r => r.dt >= begin);
            asyncDelegate(asyncContext, resp);
        }

        /// <summary>
        /// A cell is included if it begins or ends at or after begin. An open cell has dt_end
        /// MinValue, so it qualifies only through its begin.
        /// </summary>
        public void GetLimitList(DateTime begin, FObjBase.AsyncCBHandler asyncDelegate, object asyncContext)
        {
            var resp = new LANROTEC.Thick.Blowing.IService.GetLimitListReponse();
            resp.datas = mLimitList.FindAll(r => r.dt_begin >= begin || r.dt_end >= begin);
            asyncDelegate(asyncContext, resp);
        }

        /// <summary>
        /// Delay window (ms) in which PopSign gathers a limit's edges, and also the smallest on/off
        /// span PopSign accepts as real edges.
        /// </summary>
        private const int SIGN_DELAY_MS = 150;
        /// <summary>
        /// Per-limit edges awaiting PopSign. Each list is emptied when it is judged.
        /// </summary>
        private List<LANROTEC.Thick.Blowing.IService.SignData> mSign0ListNoJudge = new List<LANROTEC.Thick.Blowing.IService.SignData>();
        private List<LANROTEC.Thick.Blowing.IService.SignData> mSign1ListNoJudge = new List<LANROTEC.Thick.Blowing.IService.SignData>();
    }
}
