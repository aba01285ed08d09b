/*
 * Downloads turn-signal (limit), roll-pulse and thickness samples, then uses them to derive the
 * time series and per-rotation thickness frames behind a film-length calibration view. The
 * downloads run as a chain: each stage starts the next from its completion callback, and any stage
 * that gets too few records stops the chain. DownloadData_OK, or Load from a saved JSON file,
 * sends the lists to a BlowingDetectCore and rebuilds limit markers, thickness, line velocity, the
 * 3D film-length increment profile, the per-sample annotations and the frames, in that order. Cal
 * tries a range of film lengths on the shared core and keeps the one whose frames show the highest
 * correlation between adjacent rotations. Init must run before DownloadData, and data must be
 * loaded before Cal, SetFilmLength or SetFilmLength3D are used.
 */
using LANROTEC.Thick.Blowing.IService;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System;
using FObjBase;
using System.IO;

using LANROTEC.AppHelper;
using System.Windows;
using LANROTEC.ControlLibrary;
using Misc;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    public class CalFilmLen
        : INotifyPropertyChanged
    {
            /// <summary>
            /// Status text for the user; each download stage, each Cal step and each outcome
            /// overwrites it.
            /// </summary>
            private string msg;
            public string Msg
            {
                get { return this.msg; }
                private set
                {
                    if (string.Equals(this.msg, value, StringComparison.Ordinal))
                        return;

                    this.msg = value;
                    OnPropertyChanged("Msg");
                }
            }


            /// <summary>
            /// True from a successful DownloadData call until the chain ends, either at a stage
            /// that rejects its data or in DownloadData_OK; DownloadData refuses to start while it
            /// is set.
            /// </summary>
            private bool isDownloading;
            public bool IsDownloading
            {
                get { return this.isDownloading; }
                private set
                {
                    if (this.isDownloading == value)
                        return;
                    this.isDownloading = value;

                    OnPropertyChanged("IsDownloading");
                }
            }



            /// <summary>
            /// Cleared when a download starts and set by DownloadData_OK or by loading a file, so
            /// it stays false after a stage rejects its data.
            /// </summary>
            private bool isDataReady;
            public bool IsDataReady
            {
                get { return this.isDataReady; }
                private set
                {
                    if (this.isDataReady == value)
                        return;
                    this.isDataReady = value;

                    OnPropertyChanged("IsDataReady");
                }
            }


            /// <summary>
            /// Set while Cal scans film lengths; DownloadData refuses to start while it is set.
            /// </summary>
            private bool isCaling;
            public bool IsCaling
            {
                get { return this.isCaling; }
                private set
                {
                    if (this.isCaling == value)
                        return;
                    this.isCaling = value;

                    OnPropertyChanged("IsCaling");
                }
            }


            /// <summary>
            /// Follows the detect service's RotationCnt through the binding in Init: true once
            /// RotationCnt reaches minRotationCnt (2).
            /// </summary>
            private bool isCanDownload;
            public bool IsCanDownload
            {
                get { return this.isCanDownload; }
                private set
                {
                    if (this.isCanDownload == value)
                        return;
                    this.isCanDownload = value;

                    OnPropertyChanged("IsCanDownload");
                }
            }


            /// <summary>
            /// Total buffered minutes, truncated; DownloadData rejects any span longer than
            /// BufTotalTime.
            /// </summary>
            private int dataMaxMinute;
            public int DataMaxMinute
            {
                get { return this.dataMaxMinute; }
                private set
                {
                    if (this.dataMaxMinute == value)
                        return;
                    this.dataMaxMinute = value;

                    OnPropertyChanged("DataMaxMinute");
                }
            }

            /// <summary>
            /// One period in whole minutes, truncated; with a 6.1 minute period it is 6.
            /// </summary>
            private int dataMinMinute;
            public int DataMinMinute
            {
                get { return this.dataMinMinute; }
                private set
                {
                    if (this.dataMinMinute == value)
                        return;
                    this.dataMinMinute = value;

                    OnPropertyChanged("DataMinMinute");
                }
            }

            /// <summary>
            /// Three periods, rounded; with a 6.1 minute period, 18.3 rounds to 18.
            /// </summary>
            private int dataBestMinute;
            public int DataBestMinute
            {
                get { return this.dataBestMinute; }
                private set
                {
                    if (this.dataBestMinute == value)
                        return;
                    this.dataBestMinute = value;

                    OnPropertyChanged("DataBestMinute");
                }
            }


            /// <summary>
            /// Mean of VelocityValues; UpdateFilmLength3D treats it as the steady speed that
            /// velocity samples are measured against.
            /// </summary>
            private double velocity;
            public double Velocity1
            {
                get { return this.velocity; }
                private set
                {
                    if (this.velocity == value)
                        return;
                    this.velocity = value;

                    OnPropertyChanged("Velocity1");
                }
            }


            /// <summary>
            /// Width in seconds of the window used to smooth roll velocity; UpdateVelocityValues
            /// halves it with integer division.
            /// </summary>
            private int velocityFilter = 1;
            public int VelocityFilter
            {
                get { return this.velocityFilter; }
                private set
                {
                    if (this.velocityFilter == value)
                        return;
                    this.velocityFilter = value;

                    OnPropertyChanged("VelocityFilter");
                }
            }


            private double filmLength;
            public double FilmLength
            {
                get { return this.filmLength; }
                private set
                {
                    if (this.filmLength == value)
                        return;
                    this.filmLength = value;

                    OnPropertyChanged("FilmLength");
                }
            }

             /// <summary>
             /// Increment profile read from the detect service in 3D mode and passed to the core;
             /// SetFilmLength3D replaces it with NewFilmLength3D.
             /// </summary>
             private List<double> currFilmLength3D = new List<double>();
            public List<double> CurrFilmLength3D
            {
                get { return this.currFilmLength3D; }
                set
                {
                    this.currFilmLength3D = value;
                    OnPropertyChanged("CurrFilmLength3D");
                }
            } 


             /// <summary>
             /// Averaged profile of 100 points built by UpdateNewFilmLength3D, ready to be applied
             /// by SetFilmLength3D.
             /// </summary>
             private List<double> newFilmLength3D = new List<double>();
            public List<double> NewFilmLength3D
            {
                get { return this.newFilmLength3D; }
                set
                {
                    this.newFilmLength3D = value;
                    OnPropertyChanged("NewFilmLength3D");
                }
            }


             private List<Frame> frames = new List<Frame>();
             public List<Frame> Frames
             {
                 get { return this.frames; }
                 set
                 {
                     this.frames = value;
                     OnPropertyChanged("Frames");
                 }
             }

             /// <summary>
             /// These lists have no setter, so they are cleared and refilled in place and their
             /// change is announced with an explicit OnPropertyChanged call.
             /// </summary>
             public List<TimeValue> LimitValues { get; } = new List<TimeValue>();
            public List<TimeValue> VelocityValues { get; } = new List<TimeValue>();
            public List<TimeValue> ThicknessValues { get; } = new List<TimeValue>();
            public List<TimeValue> FilmLength3DValues { get; } = new List<TimeValue>();

            /// <summary>
            /// Thickness samples; UpdateThkList writes annotations into them and may cut off their
            /// tail.
            /// </summary>
            private List<ThkCell> mThkList = new List<ThkCell>();
            private List<LimitCell> mLimitList = new List<LimitCell>();
            private List<RollCell> mRollList = new List<RollCell>();


            IBlowingFixService mCurrBlowing;
            IBlowingDetectService mCurrRDetect;

            /// <summary>
            /// Created once here; each completed download or load calls its Init again with new
            /// input lists.
            /// </summary>
            BlowingDetectCore mRDetectCore;
            /// <summary>
            /// Copied from the fix service when a download completes, or from a saved file;
            /// OrgBoltNo is raised to at least 1.
            /// </summary>
            int NBolts, OrgBoltNo;
            public CalFilmLen()
            {
                this.mRDetectCore = new BlowingDetectCore();
            }



            /// <summary>
            /// Stores the two services and copies the current film length. Each binding below
            /// recomputes a property when the named property of the detect service changes.
            /// </summary>
            public void Init(IBlowingFixService mRenZiJiaFix,  IBlowingDetectService mRDetect)
            {
                this.mCurrBlowing = mRenZiJiaFix;
                this.mCurrRDetect = mRDetect;

                FilmLength = mRDetect.FilmLength;
                //------------------------------------ 数据范围

                Misc.BindingOperations.SetBinding(mCurrRDetect, "BufTotalTime", () =>
                {
                    DataMaxMinute = (int)(mCurrRDetect.BufTotalTime.TotalMinutes);
                });

                Misc.BindingOperations.SetBinding(mCurrRDetect, "RotationCnt", () =>
                {
                    // minRotationCnt is 2, so downloads are offered only after two rotations have
                    // been counted.
                    if (mRDetect.RotationCnt < minRotationCnt)
                    {
                        IsCanDownload = false;
                    }
                    else
                    {
                        IsCanDownload = true;
                    }
                });

                Misc.BindingOperations.SetBinding(mCurrRDetect, "RenZiJiaPeriod", () =>
                {
                    DataMinMinute = (int)(mRDetect.RenZiJiaPeriod.TotalMinutes*1.0);
                    DataBestMinute = (int)Math.Round(mRDetect.RenZiJiaPeriod.TotalMinutes * 3.0);
                });
            }


            /// <summary>
            /// Returns false without side effects if a download or Cal is running, or if the span
            /// exceeds the buffer (for example 30 minutes against a 20 minute buffer). Otherwise it
            /// starts the chain and returns true at once, before any data arrives; the outcome
            /// shows up later in IsDownloading, IsDataReady and Msg.
            /// </summary>
            public bool DownloadData(int getDataMinute)
            {
                if (IsDownloading)
                    return false;

                if (IsCaling)
                    return false;

                TimeSpan ts = TimeSpan.FromMinutes(getDataMinute);
                if (ts > mCurrRDetect.BufTotalTime)
                    return false;

                // Every stage reads dataBegin, so all requests cover the same window that ends
                // now.
                dataBegin = DateTime.Now - ts;

                IsDownloading = true;
                IsDataReady = false;

                DownloadData_limit();

                return true;
            }

            /// <summary>
            /// First stage: it needs at least two limit records, because frames and the 3D profile
            /// are built from the intervals between consecutive records.
            /// </summary>
            private void DownloadData_limit()
            {
                Msg = string.Format("下载 转向信号数据 [{0} - Now]....", dataBegin);
                mCurrRDetect.GetLimitList(dataBegin,
                    (AsyncState, retData) =>
                    {
                        Action downCompleteDelegate = AsyncState as Action;
                        GetLimitListReponse reponse = retData as GetLimitListReponse;

                        // A rejected stage clears IsDownloading and does not start the next stage,
                        // so the lists from earlier stages stay as they were.
                        if (reponse.datas == null || reponse.datas.Count() < 2)
                        {
                            Msg = "数据下载异常, 转向信号数量<2";
                            IsDownloading = false;
                            return;
                        }

                        mLimitList = reponse.datas;

                        DownloadData_roll();
                    }, null);
            }

            /// <summary>
            /// Second stage: it needs at least 10 roll pulses before it moves on to the thickness
            /// data.
            /// </summary>
            private void DownloadData_roll()
            {
                Msg = string.Format("下载 辊信号数据 [{0} - Now]....", dataBegin);
                mCurrRDetect.GetRollList(dataBegin, (AsyncState, retData) =>
                {
                    GetRollListReponse reponse = retData as GetRollListReponse;

                    if (reponse.datas == null || reponse.datas.Count() < 10)
                    {
                        Msg = "数据下载异常, 辊信号数量 < 10";
                        IsDownloading = false;
                        return;
                    }

                    mRollList = reponse.datas;

                    DownloadData_ad();

                }, null);
            }

            /// <summary>
            /// Third stage: it needs at least 10 thickness samples and converts them to ThkCell.
            /// Only 3D mode fetches the increment profile; otherwise the chain ends here.
            /// </summary>
            private void DownloadData_ad()
            {
                Msg = string.Format("下载 厚度数据 [{0} - Now]....", dataBegin);
                mCurrBlowing.GetADList(
                     dataBegin,
                    (AsyncState, retData) =>
                    {
                        GetADListReponse reponse = retData as GetADListReponse;
                        if (reponse.datas == null || reponse.datas.Count() < 10)
                        {
                            Msg = "数据下载异常, 厚度数据数量 < 10";
                            IsDownloading = false;
                            return;
                        }

                        mThkList = reponse.datas.Select(a => new ThkCell() { Thk = a.thk, Time = a.dt }).ToList();

                        if (mCurrRDetect.Is3D)
                            DownloadData_CurrFilmLength3D();
                        else
                            DownloadData_OK();
                    }, null);
            }

            /// <summary>
            /// Optional fourth stage for 3D mode; this request takes no begin time.
            /// </summary>
            private void DownloadData_CurrFilmLength3D()
            {
                Msg = string.Format("下载 膜距离增量数据 [{0} - Now]....", dataBegin);

                mCurrRDetect.GetFilmLength3D( (AsyncState, retData) =>
                {
                    GetFilmLength3DReponse reponse = retData as GetFilmLength3DReponse;

                    CurrFilmLength3D = reponse.datas;

                    DownloadData_OK();
                }, null);              
            }

            /// <summary>
            /// Order matters: the core must be initialised with the roll and limit lists before
            /// UpdateThkList asks it for film info. UpdateVelocityValues must come before the 3D
            /// profile work it triggers, and UpdateFrames reads the annotations that UpdateThkList
            /// writes.
            /// </summary>
            private void DownloadData_OK()
            {
                NBolts = mCurrBlowing.NBolts;
                OrgBoltNo = mCurrBlowing.OrgBoltNo;
                if (OrgBoltNo < 1) OrgBoltNo = 1;

                mRDetectCore.Init(mCurrRDetect.RAngle, mCurrRDetect.RollPerimeter, mCurrRDetect.RenZiJiaPeriod, mCurrRDetect.FilmLength, mCurrRDetect.Is3D, mRollList, mLimitList, CurrFilmLength3D);
                UpdateLimitValues();
                UpdateThicknessValues();
                UpdateVelocityValues(VelocityFilter);
                UpdateThkList();
                UpdateFrames();

                Msg = "数据下载完成";
                IsDownloading = false;
                IsDataReady = true;
            }
            static int minRotationCnt = 2;
         

            /// <summary>
            /// For each roll pulse i it finds the last pulse at or before dt minus half the window
            /// and the first pulse at or after dt plus half the window. It then divides the pulse
            /// count times RollPerimeter/1000 by the elapsed minutes. Example: window 10 with
            /// pulses 1 s apart gives i-5 to i+5, that is 10 pulses in 1/6 minute, so a perimeter
            /// of 314 gives 10*0.314*6 = 18.84.
            /// </summary>
            public void UpdateVelocityValues(int velocity_filter)
            {
                this.VelocityFilter = velocity_filter;
                // Integer division: a window of 1 gives a half width of 0 s, and 3 gives 1 s.
                TimeSpan tsx = TimeSpan.FromSeconds(VelocityFilter / 2);

                VelocityValues.Clear();

                for (int i = 0; i < mRollList.Count; i++)
                {
                    //对某一个时间前count/2;
                    DateTime beginDT = mRollList[i].dt - tsx;
                    DateTime endDT = mRollList[i].dt + tsx;

                    // If no pulse is found, the window reaches to the first or the last pulse.
                    int beginJ = 0, endJ = mRollList.Count() - 1;
                    for (int j = i; j >= 0; j--)
                    {
                        if (mRollList[j].dt <= beginDT)
                        {
                            beginJ = j;
                            break;
                        }
                    }

                    for (int j = i; j < mRollList.Count; j++)
                    {
                        if (mRollList[j].dt >= endDT)
                        {
                            endJ = j;
                            break;
                        }
                    }

                    // Both searches stop at i when the half width is zero, so the adjacent pair i,
                    // i+1 is used instead, or i-1, i for the last pulse.
                    if (beginJ == endJ)
                    {
                        //说过的时间过短
                        beginJ = i;
                        endJ = i + 1;
                        if (endJ >= mRollList.Count)
                        {
                            beginJ = i - 1;
                            endJ = i;
                        }
                    }

                    //计算速度：
                    TimeSpan timespanx = mRollList[endJ].dt - mRollList[beginJ].dt;
                    // 600,000,000 ticks of 100 ns make one minute.
                    double minutes = 1.0 * timespanx.Ticks / 600000000.0;



                    double velocity_x = (endJ - beginJ) * mCurrRDetect.RollPerimeter / 1000.0 / minutes;
                    VelocityValues.Add(new TimeValue()
                    {
                        Time = mRollList[i].dt
                        , Value = velocity_x
                    });
                }
                OnPropertyChanged("VelocityValues");

                // In 3D mode the increment profile and the averaged new profile are rebuilt from
                // the fresh velocities.
                Velocity1 = VelocityValues
                    .Average(tv => tv.Value);

                if (mCurrRDetect.Is3D)
                    UpdateFilmLength3D(this.Velocity1);
            }

            /// <summary>
            /// Trapezoid integration of (velocity - velocity1) over time, starting from 0 at the
            /// first sample. The whole series is then shifted so that its minimum is 0. Example:
            /// samples 1 minute apart at 21 and 23 with velocity1 20 add ((21+23)/2 - 20)*1 = 2.
            /// </summary>
            public void UpdateFilmLength3D(double velocity1)
            {
                this.Velocity1 = velocity1;

                FilmLength3DValues.Clear();

                //计算速度变化造成的长度变化,Velocity1是稳态速度
                double cur_film_length3d = 0;
                FilmLength3DValues.Add(new TimeValue()
                {
                    Time = VelocityValues[0].Time,
                    Value = cur_film_length3d
                });
                for (int i = 1; i < VelocityValues.Count; i++)
                {
                    TimeSpan timespanx = VelocityValues[i].Time - VelocityValues[i - 1].Time;
                    double minutes = 1.0 * timespanx.Ticks / 600000000.0;

                    cur_film_length3d += ((VelocityValues[i].Value + VelocityValues[i - 1].Value) / 2 - Velocity1) * minutes;

                    FilmLength3DValues.Add(new TimeValue()
                    {
                        Time = VelocityValues[i].Time,
                        Value = cur_film_length3d
                    });
                }

                double base0 = FilmLength3DValues.Min(tv => tv.Value);
                foreach (var vc in FilmLength3DValues)
                    vc.Value -= base0;

                OnPropertyChanged("FilmLength3DValues");

                // The averaged profile depends on these values, so it is rebuilt after each
                // change.
                UpdateNewFilmLength3D();
            }

            /// <summary>
            /// Copies thickness samples into the charted series unchanged.
            /// </summary>
            private void UpdateThicknessValues()
            {
                ThicknessValues.Clear();
                foreach (var thk in mThkList)
                {
                    ThicknessValues.Add(new TimeValue()
                    {
                        Time = thk.Time
                        ,
                        Value = thk.Thk
                    });
                }

                OnPropertyChanged("ThicknessValues");
            }

            /// <summary>
            /// Each marker sits at dt_begin, or at dt_end when dt_begin is DateTime.MinValue; its
            /// value is the record's no.
            /// </summary>
            private void UpdateLimitValues()
            {
                LimitValues.Clear();
                foreach (var ll in mLimitList)
                {
                    DateTime x = ll.dt_begin;
                    if (x == DateTime.MinValue)
                        x = ll.dt_end;

                    LimitValues.Add(new TimeValue()
                    {
                        Time = x
                        ,
                        Value = ll.no
                    });
                }

                OnPropertyChanged("LimitValues");
            }

            /// <summary>
            /// Asks the core for direction, angle, rotation count, velocity and InCV at each
            /// sample's time. At the first sample where the core returns a positive code, that
            /// sample and all later ones are removed and the loop stops. The removal is in place
            /// and only a new download or a load restores them, so repeated calls from Cal or
            /// SetFilmLength can shorten the list further.
            /// </summary>
            private void UpdateThkList()
            {

                for (int i = 0; i < mThkList.Count; i++)
                {
                    var thk = mThkList[i];

                    int res;
                    BlowingDetectCore.FilmInfo filmInfo;

                        res = mRDetectCore.GetFilmInfo(out filmInfo, mThkList[i].Time);

                    if (res > 0)
                    {
                        mThkList.RemoveRange(i, mThkList.Count() - i);
                        return;
                    }

                    thk.Direction = filmInfo.direction;

                    // Angles holds only this one angle; GetFrames reads Angles[0].
                    thk.Angles.Clear();
                    thk.Angles.Add(filmInfo.angle);
                    thk.RotationCnt = filmInfo.rotationCnt;
                    thk.Velocity = filmInfo.filmVelocity;
                    thk.InCV = filmInfo.inCV;
                }
            }


            /// <summary>
            /// One rotation's thickness per bolt: Thicks[b-1] holds bolt b, or NaN if no sample
            /// landed there. R is the correlation with the previous frame; IsVaild marks frames
            /// that have enough filled bolts.
            /// </summary>
            public class Frame
            {
                public double[] Thicks;
                public Misc.DIRECTION Direction;
                public int RotationCnt;
                public double R;
                public bool IsVaild;
            }

            /// <summary>
            /// For each pair of consecutive limit records, takes the span from the end of one to
            /// the start of the next and samples FilmLength3DValues at 100 evenly spaced times.
            /// Each point takes the first value at or after its time. Spans whose first record has
            /// a no other than 0 are reversed, then all spans are averaged point by point. Example:
            /// a 6 minute span gives points every 3.6 s.
            /// </summary>
            private void UpdateNewFilmLength3D()
            {
                int N = 100;
                List<IEnumerable<double>> fs = new List<IEnumerable<double>>();

                for (int i = 0; i < mLimitList.Count() - 1; i++)
                {
                    int No0 = mLimitList[i].no;
                    DateTime begin_dt = mLimitList[i].dt_end;
                    DateTime end_dt = mLimitList[i + 1].dt_begin;

                    // A span with an unset bound is skipped and left out of the average.
                    if (begin_dt == DateTime.MinValue || end_dt == DateTime.MinValue)
                        continue;

                    var a4d = FilmLength3DValues.Where(tv => tv.Time >= begin_dt && tv.Time <= end_dt);
                    double[] f = new double[N];
                    int k = 0;
                    // k only moves forward, because both the sample times and the target times
                    // rise. A target with no later sample repeats the previous point, and point 0
                    // stays 0.
                    for (int j = 0; j < f.Count(); j++)
                    {
                        DateTime ts = begin_dt + TimeSpan.FromTicks((j ) * (end_dt - begin_dt).Ticks / f.Count());
                        bool bx = false;
                        for (; k < a4d.Count(); k++)
                        {
                            if (a4d.ElementAt(k).Time >= ts)
                            {
                                f[j] = a4d.ElementAt(k).Value;
                                bx = true; 
                                break;
                            }
                        }
                        if (bx == false)
                        {
                            if (j > 0) f[j] = f[j - 1];
                        }
                    }

                    if (No0 == 0) fs.Add(f);
                    else fs.Add(f.Reverse());
                }

                List<double> fff = new List<double>();

                // Every entry of fs has N points, so the first one sets the length.
                for (int i = 0; i < fs.First().Count(); i++)//N
                {
                    double v = 0;
                    for (int j = 0; j < fs.Count(); j++)//R Frame
                    {
                        v += fs[j].ElementAt(i);
                    }
                    fff.Add(v / fs.Count());
                }

                NewFilmLength3D = fff;

            }

            public void SetFilmLength3D()
            {
                // After this line, the current profile, the new profile and the core all hold the
                // same list instance. Samples and then frames are recomputed only in 3D mode, before
                // the profile is sent to the device.
                CurrFilmLength3D = NewFilmLength3D;

                mRDetectCore.mFilmLength3D = CurrFilmLength3D;
                if (mRDetectCore.Is3D)
                {
                    UpdateThkList();
                    UpdateFrames();
                }

                mCurrRDetect.SetFilmLength3D(NewFilmLength3D);


                Window_Tip.Show("应用成功", "立体式旋转 膜距离增量设置成功", TimeSpan.FromSeconds(2));
            }

            /// <summary>
            /// Applies a film length to the property and the core, then rebuilds annotations and
            /// frames; Cal uses it to apply the best length it found.
            /// </summary>
            public void SetFilmLength(double filmLength)
            {
                FilmLength = filmLength;
                mRDetectCore.FilmLength = filmLength;

                UpdateThkList();
                UpdateFrames();
            }

            private void UpdateFrames()
            {
                Frames = GetFrames();
            }

            /// <summary>
            /// Maps each sample's angle to a 1-based bolt: floor(angle*NBolts/360), clamped to
            /// 0..NBolts-1, plus OrgBoltNo, wrapping past NBolts. Example: NBolts 96, angle 90
            /// gives 24; with OrgBoltNo 80 that is 104, which wraps to 8 and is stored at
            /// Thicks[7].
            /// </summary>
            private List<Frame> GetFrames()
            {
                List<Frame> frames = new List<Frame>();

                int lastRotationCnt = -1;
                List<double> thkAngles = new List<double>();
                int lastBolt = -1;

                Frame curFrame = null;
                int c;
                double thk;
                foreach (var thkCell in mThkList)
                {
                    c = (int)(thkCell.Angles[0] * NBolts / 360.0);
                    if (c < 0) c = 0;
                    else if (c >= NBolts) c = NBolts - 1;

                    c = c + OrgBoltNo;
                    if (c > NBolts)
                        c -= NBolts;

                    // A frame starts only at an InCV sample whose rotation count differs from the
                    // last frame's. Samples that are not InCV go into the current frame, if any.
                    if (thkCell.InCV && (lastBolt == -1 || lastRotationCnt != thkCell.RotationCnt))
                    {
                        lastRotationCnt = thkCell.RotationCnt;


                        curFrame = new Frame();

                        curFrame.RotationCnt = lastRotationCnt;
                        curFrame.Direction = thkCell.Direction;
                        curFrame.Thicks = new double[NBolts];
                        for (int ic = 0; ic < curFrame.Thicks.Count(); ic++)
                            curFrame.Thicks[ic] = double.NaN;

                        frames.Add(curFrame);

                        lastBolt = -1;
                    }

                    // Samples before the first frame belong to no frame.
                    if (curFrame == null)
                        continue;

                    // Consecutive samples on the same bolt are pooled, and a change of bolt starts
                    // a new pool; the pool's AverageNoNull result is written unless it is NaN.
                    if (lastBolt == -1 || lastBolt != c - 1)
                    {
                        thkAngles.Clear();

                    }

                    thkAngles.Add(thkCell.Thk);

                    lastBolt = c - 1;
                    thk = thkAngles.AverageNoNull();

                    if (!double.IsNaN(thk))
                        curFrame.Thicks[lastBolt] = thk;

                }

                // Starts at 1 because the first frame has no predecessor, so it keeps IsVaild
                // false and R 0. A frame is valid when more than 30% of bolts are filled; with 96
                // bolts, 29 filled pass (0.302) but 28 do not (0.292). R is computed only for
                // valid frames.
                for (int i = 1; i < frames.Count; i++)
                {
                    frames[i].IsVaild = (1.0 * frames[i].Thicks.Count(t => !double.IsNaN(t)) / frames[i].Thicks.Count() > 0.3);
                    if (frames[i].IsVaild)
                    {
                        double r = MyMath.Correl(frames[i].Thicks, frames[i-1].Thicks);
                        frames[i].R = r;
                    }
                }

                return frames;
            }

            /// <summary>
            /// Sets the core's film length, rebuilds annotations and frames, and takes the highest
            /// R. max_r and best_filmlength change only when that R is strictly greater. The core
            /// keeps the tested length afterwards, while the FilmLength property does not change.
            /// </summary>
            private bool TestFilmLength(double filmlength,ref double max_r,ref double best_filmlength, out double r)
            {
                bool isBetter=false;
                mRDetectCore.FilmLength = filmlength;

                UpdateThkList();
                var fs = GetFrames();
                r = fs.Max(f => f.R);

                if (r > max_r)
                {
                    max_r = r;
                    best_filmlength = mRDetectCore.FilmLength;
                    isBetter = true;
                }

                return isBetter;
            }

            /// <summary>
            /// Needs at least 3 rotations in the core. The range is clamped to 3..50 and scanned in
            /// 0.1 steps on a worker task. Because max_r starts at 0, the current FilmLength stays
            /// best unless some R is positive.
            /// </summary>
            public async void Cal(double begin_filmlength, double end_filmlength)
            {
                if (mRDetectCore.RotationCnt < 3)
                {
                    Msg = "---警告--- 没法自动计算，旋转次数少于3次";
                    return;
                }

                if (begin_filmlength < 3)
                    begin_filmlength = 3;
                if (end_filmlength > 50)
                    end_filmlength = 50;


                IsCaling = true;

                double max_r = 0;
                double best_filmlength = this.FilmLength;
                await Task.Factory.StartNew(() =>
                {
                    for (double l = begin_filmlength; l < end_filmlength; l += 0.1)
                    {
                        double r;
                        TestFilmLength(l, ref max_r, ref best_filmlength,  out r);

                        // Progress through the range; scanning 20 to 30, l = 25 shows 50.
                        int percent = (int)( (l - begin_filmlength) / (end_filmlength - begin_filmlength) * 100);
                        Msg = string.Format("{0:000}/100 {1:F1}m R={2:F3}  最合理[{3:F1}m MaxR={4:F3}]", percent, l, r,  best_filmlength, max_r);
                    }
                });

                // The core still holds the last tested length, so the best one is applied again,
                // which also rebuilds Frames.
                SetFilmLength(best_filmlength);
                Msg = string.Format("最合理[{0:F1}m MaxR={1:F3}]", best_filmlength, max_r);

                IsCaling = false;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Start of the download window, set by DownloadData and read by each stage's message
            /// and request.
            /// </summary>
            DateTime dataBegin;



            /// <summary>
            /// Writes the core's inputs, the bolt layout and the current thickness samples as
            /// indented JSON. Any exception while building, serialising or writing is caught and
            /// ignored.
            /// </summary>
            public void Save(string file_path)
            {
                try
                {
                    CalFilmLenJsonDB param = new CalFilmLenJsonDB()
                    {

                        RAngle = mRDetectCore.RAngle,
                        RollPerimeter = mRDetectCore.RollPerimeter,
                        RenZiJiaPeriod = mRDetectCore.RenZiJiaPeriod,
                        FilmLength = mRDetectCore.FilmLength,
                        Is3D = mRDetectCore.Is3D,
                        mRollList = mRDetectCore.mRollList,
                        mLimitList = mRDetectCore.mLimitList,
                        mFilmLength3D = mRDetectCore.mFilmLength3D,
                        NBolts = this.NBolts,
                        OrgBoltNo = this.OrgBoltNo,
                        mADList = mThkList.Select(a => new ADSingle() { dt = a.Time, thk = a.Thk }).ToList(),
                    };

                    string str = JsonConvert.SerializeObject(param, Formatting.Indented);

                    File.WriteAllText(file_path, str);
                }
                catch
                {

                }
            }


            /// <summary>
            /// Does nothing if the file is missing; errors while reading, parsing or rebuilding are
            /// caught and ignored.
            /// </summary>
            public void Load(string file_path)
            {
                try
                {
                    if (File.Exists(file_path))
                    {
                        string str = File.ReadAllText(file_path);
                        var param = JsonConvert.DeserializeObject<CalFilmLenJsonDB>(str);
                        this.Load(param);
                    }

                }
                catch
                {

                }
            }

            /// <summary>
            /// Runs the same rebuild as DownloadData_OK, but takes its inputs from the file instead
            /// of the services. CurrFilmLength3D is not set here, but the core gets the saved
            /// profile.
            /// </summary>
            private void Load(CalFilmLenJsonDB param)
            {

                mRDetectCore.Init(param.RAngle, param.RollPerimeter, param.RenZiJiaPeriod, param.FilmLength, param.Is3D, param.mRollList, param.mLimitList, param.mFilmLength3D);
                NBolts = param.NBolts;
                OrgBoltNo = param.OrgBoltNo;
                if (OrgBoltNo < 1) OrgBoltNo = 1;

                FilmLength = param.FilmLength;
                mLimitList = param.mLimitList;
                mRollList = param.mRollList;

                mThkList = param.mADList.Select(a => new ThkCell() { Thk = a.thk, Time = a.dt }).ToList();

                UpdateLimitValues();
                UpdateThicknessValues();
                UpdateVelocityValues(VelocityFilter);
                UpdateThkList();
                UpdateFrames();

                IsDataReady = true;
            }

            /// <summary>
            /// Builds 30 minutes of synthetic data in 1 s steps and loads it. Speed is 20 plus 2
            /// times a sine, and the sine period is half of RenZiJiaPeriod. Roll pulses follow the
            /// distance travelled, thickness comes from m3_thk, delayed by the film travel time,
            /// and a limit record is added once per period.
            /// </summary>
            public void Test()
            {

                CalFilmLenJsonDB param = new CalFilmLenJsonDB()
                {

                    NBolts = 96,
                    RAngle = 350,
                    RollPerimeter = 314,
                    FilmLength = 24,
                    Is3D = false,
                    mFilmLength3D = null,
                    RenZiJiaPeriod = TimeSpan.FromMinutes(6.1),
                    mADList = new List<ADSingle>(),
                    mLimitList = new List<LimitCell>(),
                    mRollList = new List<RollCell>(),
                };

                int[] m3_thk = {
                        3518,
3484,
3634,
3620,
3579,
3625,
3635,
3638,
3635,
3606,
3611,
3603,
3590,
3631,
3646,
3647,
3710,
3705,
3607,
3720,
3680,
3637,
3659,
3703,
3860,
3720,
3615,
3810,
3772,
3666,
3614,
3627,
3618,
3502,
3575,
3583,
3615,
3680,
3730,
3840,
3927,
3946,
3923,
3841,
3797,
3865,
3810,
3711,
3754,
3705,
3723,
3699,
3723,
3801,
3786,
3798,
3907,
3945,
3828,
3860,
3846,
3903,
3871,
3844,
3759,
3816,
3886,
3815,
3789,
3876,
3942,
3854,
3842,
3921,
3846,
3835,
3886,
3881,
3820,
3787,
3730,
3617,
3650,
3610,
3536,
3545,
3564,
3584,
3580,
3572,
3571,
3579,
3620,
3634,
3484,
3518,
                };
                
                double common_velocity = 20;
                TimeSpan limitTimeSpan =  TimeSpan.FromSeconds(2.3);
                double sv0v = 2;

                TimeSpan timeBegin = TimeSpan.FromMinutes(30);
                DateTime now = DateTime.Now;
                DateTime endTime = now + timeBegin;
                for (TimeSpan span = TimeSpan.Zero; span < timeBegin; span += TimeSpan.FromSeconds(1))
                {
                    DateTime curTime = now + span;

                    double cur_minutes = span.TotalMinutes;
                    // With a 6.1 minute period the sine repeats every 3.05 minutes and speed stays
                    // between 18 and 22.
                    double float_velocity = common_velocity + (Math.Sin(2*3.1415926*cur_minutes/(param.RenZiJiaPeriod.TotalMinutes / 2.0)) * sv0v);

                    if (param.mRollList.Count() == 0)
                    {
                        param.mRollList.Add(new RollCell()
                        {
                            dt = curTime
                        });
                    }
                    else
                    {
                        // Adds pulses until the distance since the last pulse is under one
                        // perimeter; at speed 20 the pulses are 0.314/20 = 0.0157 minutes (about
                        // 0.94 s) apart.
                        while ((curTime - param.mRollList.Last().dt).TotalMinutes * float_velocity > param.RollPerimeter / 1000.0)
                            param.mRollList.Add(
                                new RollCell()
                                {
                                    dt = param.mRollList.Last().dt + TimeSpan.FromMinutes(param.RollPerimeter / 1000.0 / float_velocity),
                                });
                    }

                    // Parity of whole periods elapsed; minute 7 with a 6.1 minute period gives 1.
                    int direction = (int)(cur_minutes / param.RenZiJiaPeriod.TotalMinutes) % 2;

                    // Shifts back by the travel time FilmLength/velocity and adds two periods so
                    // the value stays positive. Example at minute 0: -1.2 + 12.2 = 11.0 gives
                    // direction_f 1 and ff 4.9, so thkI = 96*4.9/6.1 = 77, read reversed as index
                    // 18.
                    double ff1 = cur_minutes - param.FilmLength / float_velocity + param.RenZiJiaPeriod.TotalMinutes * 2;
                    int direction_f = (int)(ff1 / param.RenZiJiaPeriod.TotalMinutes) % 2;
                    double ff = ff1 % param.RenZiJiaPeriod.TotalMinutes;
                    //  周期内

                    int thkI = (int)(m3_thk.Count() * (ff) / param.RenZiJiaPeriod.TotalMinutes);
                    if (thkI < 0) thkI = 0;
                    else if (thkI > m3_thk.Count()) thkI = m3_thk.Count() - 1;

                    int thk;
                    if (direction_f == 0)
                        thk = m3_thk[thkI];
                    else
                        thk = m3_thk[m3_thk.Count() - 1 - thkI];

                    param.mADList.Add(new ADSingle()
                    {
                        dt = curTime
                        ,
                        thk = thk
                    });


                    // The first limit record comes one period after the start, and each later one
                    // one period after the previous dt_end; each lasts 2.3 s and is tagged with
                    // the current direction parity.
                    if (param.mLimitList.Count() == 0)
                    {
                        if (curTime >= now + param.RenZiJiaPeriod)
                        {
                            param.mLimitList.Add(new LimitCell()
                            {
                                dt_begin =now + param.RenZiJiaPeriod,
                                dt_end = now + param.RenZiJiaPeriod + limitTimeSpan,
                                no = direction
                            });
                        }
                    }
                    else if (curTime >= param.mLimitList.Last().dt_end + param.RenZiJiaPeriod)
                    {
                        param.mLimitList.Add(new LimitCell()
                        {
                            dt_begin = param.mLimitList.Last().dt_end + param.RenZiJiaPeriod,
                            dt_end = param.mLimitList.Last().dt_end + param.RenZiJiaPeriod + limitTimeSpan,
                            no = direction
                        });
                    }
                }

                // Goes through the same rebuild as loading a file, so the view shows this data as
                // if it had been downloaded.
                this.Load(param);

            }
    }
}
