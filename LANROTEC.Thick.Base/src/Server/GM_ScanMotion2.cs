/*
 * Runs full-stroke scanning as a polled state machine. It homes once, moves to the minimum
 * position, then alternates full passes to the maximum and back. After each pass it reads the grid
 * for the whole stroke and raises EndEvent. ScanCnt limits the number of round trips, and Start2
 * restarts from homing.
 */
namespace LANROTEC.Thick.Base.Server
{
  using LANROTEC.Thick.Base.Common;
  using BriveNia;
  using Misc;
  using Newtonsoft.Json;
  using System;
  public abstract class GM_ScanMotion2 : GM_Base
  {


    /// <summary>
    /// The READY_ states run once after each start; the S states repeat for every round trip.
    /// </summary>
    private enum CTRLST
    {
      READY_ORIGIN = 1,

      READY_ORIGINWAIT,

      READY_BACKW,

      READY_BACKWAIT,

      SFORWARD,

      SFORWAIT_1,

      SFORWAIT_2,

      SBACKWARD,

      SBACKWAIT_1,

      SBACKWAIT_2,
    }

    private CTRLST state;

    private int scanCnt;
    protected int ScanCnt
    {
      get { return scanCnt; }
      set
      {
        if (scanCnt != value)
        {
          scanCnt = value;
          NotifyPropertyChanged(nameof(ScanCnt));
        }
      }
    }

    public event EndEventHandler DataPosEvent;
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

    public GM_ScanMotion2(LanrotecAD7 flyad) : base(flyad)
    {
      GMState = LANROTEC.Thick.Base.Common.CTRL_STATE.SCAN;
      // -1 means no limit: the count goes down only while it is positive, so it never reaches 0
      // and the scan runs until Stop.
      ScanCnt = -1;

      state = CTRLST.READY_ORIGIN;
      flyad.MiniGridEvent += delegate (object s, MiniGridEventArgs e)
      {
        // Device data goes out through DataPosEvent only during the two scanning passes, not
        // during homing or the first move to the minimum.
        if (state == CTRLST.SFORWAIT_1 || state == CTRLST.SBACKWAIT_1)
        {
          DataPosEvent?.Invoke(this, e);
        }
      };
    }
    protected virtual bool Start2()
    {
      state = CTRLST.READY_ORIGIN;
      StartEvent?.Invoke(this, null);
      return true;
    }
    public override void Stop()
    {
      FinishEvent?.Invoke(this, null);
      base.Stop();
    }

    /// <summary>
    /// Same rule as the other scan class: STP1 or FLAT moves to next and returns true, error
    /// reports code 4 and stops, and anything else waits for the next poll.
    /// </summary>
    private bool WaitFinish(ref CTRLST src, CTRLST next)
    {
      var sts = mLanrotecAD.DriveStatus;
      switch (sts)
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
        case CTRLST.READY_ORIGIN:
          {
            mLanrotecAD.Origin();
            state = CTRLST.READY_ORIGINWAIT;
          }
          break;
        case CTRLST.READY_ORIGINWAIT:
          WaitFinish(ref state, CTRLST.READY_BACKW);
          break;
        case CTRLST.READY_BACKW:
          {
            mLanrotecAD.SetVelocity(Velocity);
            mLanrotecAD.RuntoMin();
            state = CTRLST.READY_BACKWAIT;
          }
          break;
        case CTRLST.READY_BACKWAIT:
          WaitFinish(ref state, CTRLST.SFORWARD);
          break;
        case CTRLST.SFORWARD:
          {
            mLanrotecAD.SetVelocity(Velocity);
            mLanrotecAD.RuntoMax();
            state = CTRLST.SFORWAIT_1;
          }
          break;
        case CTRLST.SFORWAIT_1:
          if (WaitFinish(ref state, CTRLST.SFORWAIT_2))
            FlushAD(DIRECTION.FORWARD);
          break;
        case CTRLST.SFORWAIT_2:
          {
            // There is no sampling step here, so the backward pass follows right away.
            state = CTRLST.SBACKWARD;
          }
          break;
        case CTRLST.SBACKWARD:
          {
            mLanrotecAD.SetVelocity(Velocity);
            mLanrotecAD.RuntoMin();
            state = CTRLST.SBACKWAIT_1;
          }
          break;
        case CTRLST.SBACKWAIT_1:
          if (WaitFinish(ref state, CTRLST.SBACKWAIT_2))
            FlushAD(DIRECTION.BACKWARD);
          break;
        case CTRLST.SBACKWAIT_2:
          {
            state = CTRLST.SFORWARD;
            // Example: ScanCnt 3 becomes 2, 1, then 0 after the third backward pass, and Stop ends
            // the scan. The state has already been set to SFORWARD at that point.
            if (ScanCnt > 0) ScanCnt--;
            if (ScanCnt == 0)
            {
              Stop();
            }
          }
          break;
      }
    }

    /// <summary>
    /// グリッドデータを読み出し、EndEvent を通知する。
    /// </summary>
    /// <param name="direction"></param>
    private void FlushAD(DIRECTION direction)
    {
      // Covers the whole stroke. Example: PosLen 1000 and PosOfGrid 100 give s = 0, e = 10 and len
      // = 11 cells.
      int start = 0;
      int end = mLanrotecAD.PosLen;
      int s = start / mLanrotecAD.PosOfGrid;
      int e = end / mLanrotecAD.PosOfGrid;
      int len = e - s + 1;
      mLanrotecAD.GetGrid(direction, s, len, out int[] lines);
      if (EndEvent != null)
      {
        EndEvent(this, new MiniGridEventArgs() { grid_start = s, direction = direction, posOfGrid = mLanrotecAD.PosOfGrid, buf = lines });
      }
    }
  }
}
