/*
 * Runs a polled state machine that moves a scanning axis back and forth between ScanStart and
 * ScanEnd, reads the collected grid data after each pass and sends it out through EndEvent. Start2
 * sets the range, restarts the stopwatch and moves orgStartTime back by one OrgInterval, so the
 * first INIT homes at once when OrgInterval is positive. When homing is due, one cycle is origin,
 * forward pass, optional forward sample, backward pass, optional backward sample, then back to
 * INIT; otherwise INIT runs a plain forward and backward pass pair. Each wait state checks the
 * drive through WaitFinish, and a drive error stops the motion.
 */
namespace LANROTEC.Thick.Base.Server
{
  using LANROTEC.Thick.Base.Common;
  using BriveNia;
  using Misc;
  using Newtonsoft.Json;
  using System;
  using System.Diagnostics;
  public abstract class GM_ScanMotion : GM_Base
  {


    /// <summary>
    /// States for OnPoll: ORIGINWAIT through BACKW_SAMPLE form the homing cycle, and SCAN_FORW
    /// through SCAN_BACKWAIT form the plain pass pair.
    /// </summary>
    private enum CTRLST
    {
      INIT,
      ORIGINWAIT = 2,
      FORWARD,
      FORWAIT_1,
      FORWAIT_2,
      BACKWARD = 8,
      BACKWAIT_1,
      BACKWAIT_2,
      FORWAIT_SAMPLE,
      FORW_SAMPLE,
      BACKWAIT_SAMPLE,
      BACKW_SAMPLE,
      SCAN_FORW = 20,
      SCAN_FORWAIT = 21,
      SCAN_BACKW = 22,
      SCAN_BACKWAIT = 23,
    }
    protected GSample gsample;

    /// <summary>
    /// Stopwatch time from which OrgInterval is counted; IsOrging reports homing as due once
    /// OrgInterval minutes have passed since this point.
    /// </summary>
    private TimeSpan orgStartTime = TimeSpan.FromSeconds(0);

    private CTRLST state;

    /// <summary>
    /// Minutes between homing cycles; zero or negative turns homing off in IsOrging.
    /// </summary>
    private int orgInterval;
    public int OrgInterval
    {
      get { return orgInterval; }
      set
      {
        if (orgInterval != value)
        {
          orgInterval = value;
          NotifyPropertyChanged(nameof(OrgInterval));
        }
      }
    }

    private int scanStart;
    public int ScanStart
    {
      get { return scanStart; }
      set
      {
        if (scanStart != value)
        {
          scanStart = value;
          NotifyPropertyChanged(nameof(ScanStart));
        }
      }
    }

    private int scanEnd;
    public int ScanEnd
    {
      get { return scanEnd; }
      set
      {
        if (scanEnd != value)
        {
          scanEnd = value;
          NotifyPropertyChanged(nameof(ScanEnd));
        }
      }
    }

    public event EndEventHandler DataPosEvent;

    /// <summary>
    /// 通常スキャンの信号
    /// </summary>
    public event EndEventHandler EndEvent;

    public event EventHandler StartEvent;

    public event EventHandler FinishEvent;


    private uint velocity;
    public uint Velocity
    {
      get { return velocity; }
      set
      {
        if (velocity != value)
        {
          velocity = value;
          NotifyPropertyChanged(nameof(Velocity));
        }
      }
    }

    private Stopwatch timer = new Stopwatch();

    public GM_ScanMotion(LanrotecAD7 flyad, GSample gsample) : base(flyad)
    {
      GMState = LANROTEC.Thick.Base.Common.CTRL_STATE.SCAN;
      this.gsample = gsample;
      // Stays -1 until Start2 supplies the real range.
      ScanStart = -1;
      ScanEnd = -1;
      // Device grid data goes out through DataPosEvent only while a pass is moving; it does not go
      // out during homing or sample moves.
      flyad.MiniGridEvent += delegate (object s, MiniGridEventArgs e)
      {
        if (state == CTRLST.FORWAIT_1 || state == CTRLST.BACKWAIT_1 || state == CTRLST.SCAN_FORWAIT || state == CTRLST.SCAN_BACKWAIT)
        {
          DataPosEvent?.Invoke(this, e);
        }
      };
    }
    protected virtual bool Start2(int start, int end)
    {
      ScanStart = start;
      ScanEnd = end;
      timer.Restart();

      // Example: OrgInterval 10 gives -10 min, so orgStartTime + 10 min = 0 and IsOrging is
      // already true at elapsed 0.
      orgStartTime = TimeSpan.FromMinutes(-OrgInterval);
      state = CTRLST.INIT;
      if (gsample != null) gsample.Init(ScanStart, ScanEnd);

      StartEvent?.Invoke(this, null);
      return true;
    }
    public override void Stop()
    {
      timer.Stop();
      FinishEvent?.Invoke(this, null);
      base.Stop();
    }

    /// <summary>
    /// Returns true only on the poll where the drive reports STP1 or FLAT, after setting src to
    /// next. On error it reports code 4 and stops. Any other status leaves src unchanged, so the
    /// same state checks again on the next poll.
    /// </summary>
    private bool WaitFinish(ref CTRLST src, CTRLST next)
    {
      switch (mLanrotecAD.DriveStatus)
      {
        case DRIVE_MAN_STATUS.DMS_STP1:
        case DRIVE_MAN_STATUS.DMS_FLAT:
          src = next;
          return true;
        case DRIVE_MAN_STATUS.DMS_ERROR:
          NotifyError(4);
          Stop();
          return false;
      }
      return false;
    }

    /// <summary>
    /// スキャン動作の状態を進める。
    /// </summary>
    protected override void OnPoll()
    {
      switch (state)
      {
        case CTRLST.INIT:
          if (IsOrging())
          {
            mLanrotecAD.Origin();
            state = CTRLST.ORIGINWAIT;
          }
          else
          {
            state = CTRLST.SCAN_FORW;
          }
          break;
        case CTRLST.ORIGINWAIT:
          WaitFinish(ref state, CTRLST.FORWARD);
          break;
        case CTRLST.FORWARD:
          {
            // With a forward sample range, MT4501 travels to the range end and samples in place in
            // FORW_SAMPLE. Other motors stop at the range start, and FORWAIT_2 then moves them
            // through the range at the sampler's speed.
            int target = ScanEnd;
            if (gsample != null && gsample.GetSampleRange(DIRECTION.FORWARD, out int s0_start, out int s0_end))
            {
              switch (mLanrotecAD.MotorType)
              {
                case MOTORTYPE.MT4501:
                  target = s0_end;
                  break;
                default:
                  target = s0_start;
                  break;
              }
            }
            mLanrotecAD.SetVelocity(Velocity);
            mLanrotecAD.Runto(target);
            state = CTRLST.FORWAIT_1;
          }
          break;
        case CTRLST.FORWAIT_1:
          // FlushAD runs once, on the poll where the move completes, because the state has moved
          // on by then.
          if (WaitFinish(ref state, CTRLST.FORWAIT_2))
            FlushAD(DIRECTION.FORWARD);
          break;
        case CTRLST.FORWAIT_2:
          // This default applies when there is no sampler or no forward range, and skips sampling.
          state = CTRLST.BACKWARD;

          if (gsample != null && gsample.GetSampleRange(DIRECTION.FORWARD, out int sf_start, out int sf_end))
          {
            switch (mLanrotecAD.MotorType)
            {
              case MOTORTYPE.MT4501:
                state = CTRLST.FORW_SAMPLE;
                break;
              default:
                mLanrotecAD.SetVelocity(gsample.Velocity);
                mLanrotecAD.Runto(sf_end);
                state = CTRLST.FORWAIT_SAMPLE;
                break;
            }
          }
          break;
        case CTRLST.FORWAIT_SAMPLE:
          WaitFinish(ref state, CTRLST.FORW_SAMPLE);
          break;
        // Both paths reach this state with gsample non-null, because a range was reported.
        case CTRLST.FORW_SAMPLE:
          gsample.Do(DIRECTION.FORWARD);
          state = CTRLST.BACKWARD;
          break;
        case CTRLST.BACKWARD:
          {
            // Mirrors the forward case: MT4501 goes to the backward range start, and other motors
            // stop at its end and then sweep to the start.
            int target = ScanStart;
            if (gsample != null && gsample.GetSampleRange(DIRECTION.BACKWARD, out int sb_start, out int sb_end))
            {
              switch (mLanrotecAD.MotorType)
              {
                case MOTORTYPE.MT4501:
                  target = sb_start;
                  break;
                default:
                  target = sb_end;
                  break;
              }
            }
            mLanrotecAD.SetVelocity(Velocity);
            mLanrotecAD.Runto(target);
            state = CTRLST.BACKWAIT_1;
          }
          break;
        case CTRLST.BACKWAIT_1:
          if (WaitFinish(ref state, CTRLST.BACKWAIT_2))
            FlushAD(DIRECTION.BACKWARD);
          break;
        case CTRLST.BACKWAIT_2:
          if (gsample != null && gsample.GetSampleRange(DIRECTION.BACKWARD, out int sbf_start, out int sbf_end))
          {
            switch (mLanrotecAD.MotorType)
            {
              case MOTORTYPE.MT4501:
                state = CTRLST.BACKW_SAMPLE;
                break;
              default:
                mLanrotecAD.SetVelocity(gsample.Velocity);
                mLanrotecAD.Runto(sbf_start);
                state = CTRLST.BACKWAIT_SAMPLE;
                break;
            }
          }
          else
          {
            // With no backward sample, the interval restarts only if there is no sampler or the
            // sampler reports OK. Otherwise the next INIT homes again straight away.
            if (gsample == null || gsample.OK())
              orgStartTime = timer.Elapsed;
            state = CTRLST.INIT;
          }
          break;
        case CTRLST.BACKWAIT_SAMPLE:
          WaitFinish(ref state, CTRLST.BACKW_SAMPLE);
          break;
        case CTRLST.BACKW_SAMPLE:
          gsample.Do(DIRECTION.BACKWARD);
          // A sample that is not OK leaves orgStartTime unchanged, so the next INIT homes and
          // samples again.
          if (gsample.OK())
            orgStartTime = timer.Elapsed;
          state = CTRLST.INIT;
          break;
        case CTRLST.SCAN_FORW:
          {
            int target = ScanEnd;
            mLanrotecAD.SetVelocity(Velocity);
            mLanrotecAD.Runto(target);
            state = CTRLST.SCAN_FORWAIT;
          }
          break;
        case CTRLST.SCAN_FORWAIT:
          if (WaitFinish(ref state, CTRLST.SCAN_BACKW))
            FlushAD(DIRECTION.FORWARD);
          break;
        case CTRLST.SCAN_BACKW:
          {
            int target = ScanStart;
            mLanrotecAD.SetVelocity(Velocity);
            mLanrotecAD.Runto(target);
            state = CTRLST.SCAN_BACKWAIT;
          }
          break;
        case CTRLST.SCAN_BACKWAIT:
          // Returning to INIT after each pair means the homing interval is checked once per round
          // trip.
          if (WaitFinish(ref state, CTRLST.INIT))
            FlushAD(DIRECTION.BACKWARD);
          break;
      }
    }

    /// <summary>
    /// 原点スキャンが必要であればtrueを返します。
    /// </summary>
    /// <returns></returns>
    private bool IsOrging()
    {
      if (OrgInterval > 0)
      {
        if (timer.Elapsed >= orgStartTime + TimeSpan.FromMinutes(OrgInterval))
        {
          return true;
        }
      }
      return false;
    }
    private bool IsOrgEnable()
    {
      if (OrgInterval > 0) return true;
      else return false;
    }

    /// <summary>
    /// グリッドデータを読み出し、EndEvent を通知する。
    /// </summary>
    /// <param name="direction"></param>
    private void FlushAD(DIRECTION direction)
    {
      // Example: ScanStart 250, ScanEnd 1000, PosOfGrid 100 give s = 2, e = 10 and len = 9 grid
      // cells, ends included.
      int start = ScanStart;
      int end = ScanEnd;
      int s = start / mLanrotecAD.PosOfGrid;
      int e = end / mLanrotecAD.PosOfGrid;
      // A start far enough below zero (for example -250 gives -2) is clamped to the first cell.
      if (s < 0) s = 0;
      int len = e - s + 1;
      mLanrotecAD.GetGrid(direction, s, len, out int[] lines);
      if (EndEvent != null)
      {
        EndEvent(this, new MiniGridEventArgs() { grid_start = s, direction = direction, posOfGrid = mLanrotecAD.PosOfGrid, buf = lines });
      }
    }
  }
}
