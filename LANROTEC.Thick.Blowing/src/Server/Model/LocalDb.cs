/*
 * Holds the state of the profile currently being recorded: the current Db_Profile, the recording
 * start and end times, and a flag marking that storing the profile has finished. The times and
 * flag notify listeners on change; CurrProfile is a plain field whose assignment raises no event.
 */
using System;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.Server.Model {
  /// <summary>
  /// 追加 当前数据库实体属性
  /// </summary>
  public class LocalDb : INotifyPropertyChanged {

    /// <summary>
    /// Public field, so replacing it raises no PropertyChanged; listeners must watch the other
    /// properties.
    /// </summary>
    public Db_Profile CurrProfile;

    private DateTime profileStartTime;
    private DateTime profileEndTime;
    private bool isProfileFinished;

    /// <summary>
    /// 录制启动时间
    /// </summary>
    public DateTime ProfileStartTime {
      get { return profileStartTime; }
      set {
        if (DateTime.Equals(profileStartTime, value)) return;
        profileStartTime = value;
        OnPropertyChanged(nameof(ProfileStartTime));
      }
    }

    /// <summary>
    /// 录制截止时间
    /// </summary>
    public DateTime ProfileEndTime {
      get { return profileEndTime; }
      set {
        if (DateTime.Equals(profileEndTime, value)) return;
        profileEndTime = value;
        OnPropertyChanged(nameof(ProfileEndTime));
      }
    }
    

    /// <summary>
    /// Profile结束存储标记
    /// </summary>
    public bool IsProfileFinished {
      get { return isProfileFinished; }
      set {
        // Setting the same flag value twice raises only one notification.
        if (isProfileFinished == value) return;
        isProfileFinished = value;
        OnPropertyChanged(nameof(IsProfileFinished));
      }
    }
    


    /// <summary>
    /// 本地数据库层
    /// </summary>
    public LocalDb() {
      // Leaves CurrProfile null; the start and end times stay at DateTime.MinValue and
      // IsProfileFinished stays false until assigned.
      Init();
    }

    private void Init() {
      CurrProfile = null;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName) {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
