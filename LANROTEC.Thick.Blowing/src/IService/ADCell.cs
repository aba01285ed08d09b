/*
 * Pairs one AD reading with its timestamp and the encoder state at that moment (direction,
 * velocity, angle list, rotation count, CV flag). Each property setter raises PropertyChanged only
 * when the new value differs from the stored one. ToString renders the cell as a one-line log
 * summary, and Clone copies only the time and AD value into a new cell.
 */
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.IService {
  /// <summary>
  /// AD 时间对
  /// </summary>
  public class ADCell : INotifyPropertyChanged {
    private DateTime time;
    /// <summary>
    /// Starts as MyBase.NULL_VALUE rather than 0 until a reading is assigned.
    /// </summary>
    private int ad = MyBase.NULL_VALUE;
    private DIRECTION direction;
    private double velocity;
    private int rotationCnt;
    private bool inCV;

    /// <summary>
    /// 时间
    /// </summary>
    public DateTime Time {
      get { return time; }
      set {
        // DateTime.Equals compares ticks only, so a value differing just in Kind counts as equal
        // and raises no event.
        if (DateTime.Equals(time, value)) return;
        time = value;
        OnPropertyChanged(nameof(Time));
      }
    }
    /// <summary>
    /// AD值
    /// </summary>
    public int Ad {
      get { return ad; }
      set {
        if (ad == value) return;
        ad = value;
        OnPropertyChanged(nameof(Ad));
      }
    }
    /// <summary>
    /// 编码器方向
    /// </summary>
    public DIRECTION Direction {
      get { return direction; }
      set {
        if (direction == value) return;
        direction = value;
        OnPropertyChanged(nameof(Direction));
      }
    }
    /// <summary>
    /// 速度计算来源，常规是按照角度变化的时间差进行计算的, (m/min)
    /// </summary>
    public double Velocity {
      get { return velocity; }
      set {
        if (velocity == value) return;
        velocity = value;
        OnPropertyChanged(nameof(Velocity));
      }
    }
    /// <summary>
    /// 从其它地方传递过来的 （0- 360°） 区间内旋转过程
    /// </summary>
    public List<double> Angles { get; }  = new List<double>();

    /// <summary>
    /// 转动了多少次
    /// </summary>
    public int RotationCnt {
      get { return rotationCnt; }
      set {
        if (rotationCnt == value) return;
        rotationCnt = value;
        OnPropertyChanged(nameof(RotationCnt));
      }
    }

    /// <summary>
    /// 处于cv 段
    /// </summary>
    public bool InCV {
      get { return inCV; }
      set {
        if (inCV == value) return;
        inCV = value;
        OnPropertyChanged(nameof(InCV));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// 转换成字符串
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
      var angles = "";
      // Joins the angles comma-separated with one decimal each, e.g. 12.34 and 15 give
      // "12.3°,15.0°"; an empty list leaves the brackets empty.
      foreach (var ang in Angles) {
        if (!string.IsNullOrEmpty(angles)) {
          angles += ",";
        }
        angles += string.Format("{0:F1}°", ang);
      }
      // Time is shown as minutes:seconds.milliseconds, "正" only for FORWARD and "反" for any other
      // direction, and "cv" only when InCV is set.
      return string.Format("{0:mm:ss.fff} [{1}] {2:F1}m/min ({3}){4}次 {5}", Time, angles, Velocity, (Direction == DIRECTION.FORWARD ? "正" : "反"), RotationCnt, InCV ? "cv" : "");
    }

    /// <summary>
    /// Only Time and Ad are copied; Direction, Velocity, Angles, RotationCnt and InCV keep their
    /// defaults, and subscribers of the source are not carried over.
    /// </summary>
    public ADCell Clone() {
      var ad = new ADCell() {
        Time = this.Time,
        Ad = this.Ad
      };
      return ad;
    }

    protected void OnPropertyChanged(string propertyName) {
      // With no subscribers the null-conditional call does nothing.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
