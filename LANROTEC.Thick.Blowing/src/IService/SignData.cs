/*
 * Records one numbered signal event: its number, trigger time, on/off state and an Interval value,
 * each raising PropertyChanged only when the assigned value actually differs.
 */
using System;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.IService {
  /// <summary>
  /// 信号数据类
  /// </summary>
  public class SignData : INotifyPropertyChanged {
    private int no;
    private DateTime time;
    private bool on;
    private TimeSpan interval;

    /// <summary>
    /// 信号编码
    /// </summary>
    public int No {
      get { return no; }
      set {
        if (no == value) return;
        no = value;
        OnPropertyChanged(nameof(No));
      }
    }
    /// <summary>
    /// 信号触发时间
    /// </summary>
    public DateTime Time {
      get { return time; }
      set {
        // DateTime.Equals compares ticks only, so a time that differs just in Kind raises no
        // event.
        if (DateTime.Equals(time, value)) return;
        time = value;
        OnPropertyChanged(nameof(Time));
      }
    }
    /// <summary>
    /// 信号是否触发
    /// </summary>
    public bool On {
      get { return on; }
      set {
        if (on == value) return;
        on = value;
        OnPropertyChanged(nameof(On));
      }
    }
    /// <summary>
    /// 两个信号要小于指定的时间间隔，才能触发下时间计算
    /// </summary>
    public TimeSpan Interval {
      get { return interval; }
      set {
        // TimeSpan equality is by ticks, so assigning an equal span built another way raises
        // nothing.
        if (TimeSpan.Equals(interval, value)) return;
        interval = value;
        OnPropertyChanged(nameof(Interval));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName) {
      // Fires once per changed property, named by nameof in each setter.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
