/*
 * A base client proxy for a blowing service. It holds die-bolt layout settings, probe side and
 * measurement type as notifying properties, and exposes a pushed data event. NBolts is computed
 * rather than stored, so the two setters it depends on also raise its notification. Apply forwards
 * to the inherited Call with no arguments and is virtual so subclasses can replace it.
 */
using LANROTEC.Thick.Blowing.IService;
using FObjBase;
using FObjBase.Reflect;
using Misc;
using System;
using System.Runtime.CompilerServices;

namespace LANROTEC.Thick.Blowing.Client {
    public class BlowingServiceClient : Reflect_SeviceClient, IBlowingService {

        protected override Type InterfaceType => typeof(IBlowingFixService);
        public BlowingServiceClient(uint serviceId) : base(serviceId) { }

        public BlowingServiceClient(uint serviceId, string connName) : base(serviceId, connName) { }

        /// <summary>
        /// The event is typed as plain EventHandler, but Trigger_DataEvent passes
        /// RenZiJiaDataEventArgs, so handlers must cast e to reach its data.
        /// </summary>
        [Push(typeof(RenZiJiaDataEventArgs))]
        public event EventHandler DataEvent;

        /// <summary>
        /// Raises DataEvent with this client as sender. With no subscribers the null-conditional
        /// makes it a no-op.
        /// </summary>
        public void Trigger_DataEvent(RenZiJiaDataEventArgs e) { DataEvent?.Invoke(this, e); }

        int _ChannelCnt = 44;
        public int ChannelCnt {
            get { return _ChannelCnt; }
            set {
                if (this._ChannelCnt == value) return;
                // NBolts has no setter of its own, so its notification is raised here. With the
                // defaults 44 and 2 it reads 88; setting ChannelCnt to 50 makes it 100. BPC below
                // does the same.
                _ChannelCnt = value; NotifyPropertyChanged(nameof(NBolts)); NotifyPropertyChanged();
            }
        }

        int _BPC = 2;
        public int BPC {
            get { return _BPC; }
            set {
                if (this._BPC == value) return;
                _BPC = value; NotifyPropertyChanged(nameof(NBolts)); NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed on each read from the two properties above; int multiplication can overflow
        /// for very large inputs.
        /// </summary>
        public int NBolts { get { return ChannelCnt * BPC; } }

        int _OrgBoltNo = 1;
        /// <summary>
        /// 开始螺栓序号，0为无效
        /// </summary>
        public int OrgBoltNo {
            get { return _OrgBoltNo; }
            set {
                if (this._OrgBoltNo == value) return;
                _OrgBoltNo = value; NotifyPropertyChanged(); }
        }

        bool _IsUsedMap;
        /// <summary>
        /// 是否使用螺栓表
        /// </summary>
        public bool IsUsedMap {
            get { return _IsUsedMap; }
            set {
                if (this._IsUsedMap == value) return;
                _IsUsedMap = value; NotifyPropertyChanged(); }
        }

        BoltMapCell[] _Map;
        public BoltMapCell[] Map {
            get { return _Map; }
            set {
                // Compares array references, so changing elements inside the current array and
                // reassigning the same array raises no notification.
                if (this._Map == value) return;
                _Map = value; NotifyPropertyChanged(); }
        }

        BlowingType _BType;
        /// <summary>
        /// X射线 还是 超声
        /// </summary>
        public BlowingType BType {
            get { return _BType; }
            set {
                if (this._BType == value) return;
                _BType = value; NotifyPropertyChanged(); }
        }

        bool _IsProbeRight;
        /// <summary>
        /// 探头位置，true：运动前进方向的右侧；false：为左侧。默认false
        /// </summary>
        public bool IsProbeRight {
            get { return _IsProbeRight; }
            set {
                if (this._IsProbeRight == value) return;
                _IsProbeRight = value; NotifyPropertyChanged();
            }
        }

        public virtual void Apply() { Call(); }

    }
}
