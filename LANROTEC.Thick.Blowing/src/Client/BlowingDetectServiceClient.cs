/*
 * A client-side proxy for the blowing detect service. Each setting and status value is a property
 * that raises a change notification only when its value really changes. Apply, the list queries
 * and the 3D film-length pair each forward to the inherited Call. Where a method has inputs, they
 * are wrapped in an anonymous object whose property names match the parameter names. Query methods
 * hand their asyncDelegate and asyncContext to Call unchanged. The field initialisers (350, 26,
 * 314, Short, DIR_CCW) are the values the object holds until a setter changes them.
 */
using LANROTEC.Thick.Blowing.IService;
using FObjBase;
using FObjBase.Reflect;
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LANROTEC.Thick.Blowing.Client {
    /// <summary>
    /// Declares INotifyPropertyChanged, but NotifyPropertyChanged is not defined in this class;
    /// every setter relies on the inherited one.
    /// </summary>
    public class BlowingDetectServiceClient : Reflect_SeviceClient, IBlowingDetectService, INotifyPropertyChanged {
        public BlowingDetectServiceClient(uint serviceId) : base(serviceId) { }

        public BlowingDetectServiceClient(uint serviceId, string connName) : base(serviceId, connName) { }

        /// <summary>
        /// Gives the base class IBlowingDetectService as the interface this proxy stands for.
        /// </summary>
        protected override Type InterfaceType => typeof(IBlowingDetectService);

        /// <summary>
        /// Starts at 350 rather than zero, so a freshly built client already reports 350 before any
        /// value is assigned.
        /// </summary>
        double _RAngle = 350d;
        /// <summary>
        /// 角度
        /// </summary>
        public double RAngle {
            get { return _RAngle; }
            set {
                // Every setter in this class uses the same pattern: an equal value returns early,
                // so assigning the current value raises no PropertyChanged. For double, a NaN
                // never equals itself, so assigning NaN always notifies.
                if (this._RAngle == value) return;
                _RAngle = value; NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// TimeSpan fields start at TimeSpan.Zero; this and the other unset TimeSpan properties
        /// report zero until assigned.
        /// </summary>
        TimeSpan _DefaultRPeriod;
        /// <summary>
        /// 绕圈周期
        /// </summary>
        public TimeSpan DefaultRPeriod {
            get { return _DefaultRPeriod; }
            set {
                if (this._DefaultRPeriod == value) return;
                _DefaultRPeriod = value; NotifyPropertyChanged();
            }
        }

        TimeSpan _AccDecTime;
        /// <summary>
        /// 环加减速时间
        /// </summary>
        public TimeSpan AccDecTime {
            get { return _AccDecTime; }
            set {
                if (this._AccDecTime == value) return;
                _AccDecTime = value; NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The zero-based name matches the one-based "标记1" in the summary; IsSign1Double likewise
        /// maps to "标记2".
        /// </summary>
        bool _IsSign0Double;
        /// <summary>
        /// 标记1做双标记
        /// </summary>
        public bool IsSign0Double {
            get { return _IsSign0Double; }
            set {
                if (this._IsSign0Double == value) return;
                _IsSign0Double = value; NotifyPropertyChanged();
            }
        }

        bool _IsSign1Double;
        /// <summary>
        /// 标记2做双标记
        /// </summary>
        public bool IsSign1Double {
            get { return _IsSign1Double; }
            set {
                if (this._IsSign1Double == value) return;
                _IsSign1Double = value; NotifyPropertyChanged();
            }
        }

        BlowingSignType _SignType = BlowingSignType.Short;
        /// <summary>
        /// 标记类型
        /// </summary>
        public BlowingSignType SignType {
            get { return _SignType; }
            set {
                if (this._SignType == value) return;
                _SignType = value; NotifyPropertyChanged();
            }
        }

        TimeSpan _LimitSignTime;
        /// <summary>
        /// 限制时间
        /// </summary>
        public TimeSpan LimitSignTime {
            get { return _LimitSignTime; }
            set {
                if (this._LimitSignTime == value) return;
                _LimitSignTime = value; NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to 26; with RollPerimeter defaulting to 314, both are plain stored numbers and
        /// nothing in this class derives one from the other.
        /// </summary>
        double _FilmLength = 26;
        /// <summary>
        /// 料环长度
        /// </summary>
        public double FilmLength {
            get { return _FilmLength; }
            set {
                if (this._FilmLength == value) return;
                _FilmLength = value; NotifyPropertyChanged();
            }
        }

        double _RollPerimeter = 314d;
        /// <summary>
        /// 卷周长
        /// </summary>
        public double RollPerimeter {
            get { return _RollPerimeter; }
            set {
                if (this._RollPerimeter == value) return;
                _RollPerimeter = value; NotifyPropertyChanged();
            }
        }

        bool _IsSignFilter;
        public bool IsSignFilter {
            get { return _IsSignFilter; }
            set {
                if (this._IsSignFilter == value) return;
                _IsSignFilter = value; NotifyPropertyChanged();
            }
        }

        bool _IsLackSignMode;
        /// <summary>
        /// 缺标模式
        /// </summary>
        public bool IsLackSignMode {
            get { return _IsLackSignMode; }
            set {
                if (this._IsLackSignMode == value) return;
                _IsLackSignMode = value; NotifyPropertyChanged();
            }
        }

        bool _Is3D;
        /// <summary>
        /// 3D
        /// </summary>
        public bool Is3D {
            get { return _Is3D; }
            set {
                if (this._Is3D == value) return;
                _Is3D = value; NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Stored and notified separately from RAngle even though both carry the same summary;
        /// changing one never touches the other.
        /// </summary>
        double _Angle;
        /// <summary>
        /// 角度
        /// </summary>
        public double Angle {
            get { return _Angle; }
            set {
                if (this._Angle == value) return;
                _Angle = value; NotifyPropertyChanged();
            }
        }

        DIRECTION _Direction = DIRECTION.DIR_CCW;
        /// <summary>
        /// 方向
        /// </summary>
        public DIRECTION Direction {
            get { return _Direction; }
            set {
                if (this._Direction == value) return;
                _Direction = value; NotifyPropertyChanged();
            }
        }

        int _RotationCnt;
        /// <summary>
        /// 转动到目前为止转动了几圈
        /// </summary>
        public int RotationCnt {
            get { return _RotationCnt; }
            set {
                if (this._RotationCnt == value) return;
                _RotationCnt = value; NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Negative values are sentinels, so code comparing distances should treat only zero and
        /// above as a count.
        /// </summary>
        int _LastLimitNo;
        /// <summary>
        /// 上次限制标记离目前有几个。-1-已经触发没有标记。-2-根本没有出现过
        /// </summary>
        public int LastLimitNo {
            get { return _LastLimitNo; }
            set {
                if (this._LastLimitNo == value) return;
                _LastLimitNo = value; NotifyPropertyChanged();
            }
        }

        TimeSpan _PastTime;
        /// <summary>
        /// 检测模块_PastTime
        /// </summary>
        public TimeSpan PastTime {
            get { return _PastTime; }
            set {
                if (this._PastTime == value) return;
                _PastTime = value; NotifyPropertyChanged();
            }
        }


        /// <summary>
        /// Starts at 0 and, like every property here, changes only through its setter.
        /// </summary>
        double _FilmVelocity = 0d;
        public double FilmVelocity {
            get { return _FilmVelocity; }
            set {
                if (this._FilmVelocity == value) return;
                _FilmVelocity = value; NotifyPropertyChanged();
            }
        }

        TimeSpan _RenZiJiaPeriod;
        /// <summary>
        /// 人字架周期
        /// </summary>
        public TimeSpan RenZiJiaPeriod {
            get { return _RenZiJiaPeriod; }
            set {
                if (this._RenZiJiaPeriod == value) return;
                _RenZiJiaPeriod = value; NotifyPropertyChanged();
            }
        }

        TimeSpan _SwapCoolTime;
        /// <summary>
        /// 人字架2不转动多久
        /// </summary>
        public TimeSpan SwapCoolTime {
            get { return _SwapCoolTime; }
            set {
                if (this._SwapCoolTime == value) return;
                _SwapCoolTime = value; NotifyPropertyChanged();
            }
        }

        TimeSpan _BufTotalTime;
        /// <summary>
        /// 从2-3中间这段的最小时间
        /// </summary>
        public TimeSpan BufTotalTime {
            get { return _BufTotalTime; }
            set {
                if (this._BufTotalTime == value) return;
                _BufTotalTime = value; NotifyPropertyChanged();
            }
        }


        /// <summary>
        /// Passes no argument object, so none of the property values above travel inside this call
        /// itself.
        /// </summary>
        public void Apply() { Call(); }

        /// <summary>
        /// Passes a null argument object because the query takes no inputs. Only the callback and
        /// its context are handed on.
        /// </summary>
        public void GetSignList(AsyncCBHandler asyncDelegate, object asyncContext) { Call(obj: null, asyncDelegate: asyncDelegate, asyncContext: asyncContext); }

        /// <summary>
        /// Wraps begin in an anonymous object so it reaches Call as a property named "begin";
        /// GetRollList below sends its begin the same way.
        /// </summary>
        public void GetLimitList(DateTime begin, AsyncCBHandler asyncDelegate, object asyncContext) { Call(obj: new { begin }, asyncDelegate: asyncDelegate, asyncContext: asyncContext); }

        public void GetRollList(DateTime begin, AsyncCBHandler asyncDelegate, object asyncContext) { Call(obj: new { begin }, asyncDelegate: asyncDelegate, asyncContext: asyncContext); }

        public void GetFilmLength3D(AsyncCBHandler asyncDelegate, object asyncContext) { Call(obj: null, asyncDelegate: asyncDelegate, asyncContext: asyncContext); }

        /// <summary>
        /// Sends the list without a callback, so the caller gets no reply through this method.
        /// GetFilmLength3D is the reading counterpart.
        /// </summary>
        public void SetFilmLength3D(List<double> data) { Call(obj: new { data }); }


    }

}
