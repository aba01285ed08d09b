/*
 * Mirrors a remote film position detection object over an FObj connection and lets callers drive
 * it. On connect the client reads members 0 and 1 and subscribes to change reports. Values for
 * those members, whether read or pushed, are JSON populated into this instance, and every property
 * raises PropertyChanged only when its value differs. Commands go out as numbered remote function
 * calls, and Apply copies the settings into a parameter pack and writes it as member 0. Info id 2
 * is handled separately and surfaces as FilmPosAt01Event.
 */
using System;
using System.Linq;
using Misc;
using FObjBase;

using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using LANROTEC.Thick.Base.IService;

using Newtonsoft.Json;
using AutoMapper;

using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace LANROTEC.Thick.Base.Client
{
    public class FilmPositionDetectServiceClient : FObjServiceClient, IFilmPositionDetectService, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared AutoMapper instance used by Apply. It maps members of this client onto
        /// Pack_Params by matching names, so renaming a property on either side leaves that
        /// destination member at its default.
        /// </summary>
        private static Mapper Mapper { get; } = new Mapper(new MapperConfiguration(c => { c.CreateMap<FilmPositionDetectServiceClient, FILMPOS_OBJ_INTERFACE.Pack_Params>(); }));

        #region properties 
        
        double _filmVelocity;
        /// <summary>
        /// The JsonProperty attribute lets Json.NET's PopulateObject write through the protected
        /// setter, which is how received JSON updates a value callers can only read. The next five
        /// properties use the same pattern.
        /// </summary>
        [JsonProperty]
        public double FilmVelocity
        {
            get => _filmVelocity;
            protected set
            {
                // PopulateObject re-assigns each property found in the JSON on every update, and
                // this guard stops unchanged values from raising PropertyChanged.
                if (_filmVelocity == value) return;
                _filmVelocity = value;
                NotifyPropertyChanged();
            }
        }
        double _filmPosition;
        [JsonProperty]
        public double FilmPosition
        {
            get => _filmPosition;
            protected set
            {
                if (_filmPosition == value) return;
                _filmPosition = value;
                NotifyPropertyChanged();
            }
        }
        bool _isRunning;
        [JsonProperty]
        public bool IsRunning
        {
            get => _isRunning;
            protected set
            {
                if (_isRunning == value) return;
                _isRunning = value;
                NotifyPropertyChanged();
            }
        }
        double _vDistanceWithHeaderInUsed;
        [JsonProperty]
        public double VDistanceWithHeaderInUsed
        {
            get => _vDistanceWithHeaderInUsed;
            protected set
            {
                if (_vDistanceWithHeaderInUsed == value) return;
                _vDistanceWithHeaderInUsed = value;
                NotifyPropertyChanged();
            }
        }
        double _vSensorOffsetInUsed;
        [JsonProperty]
        public double VSensorOffsetInUsed
        {
            get => _vSensorOffsetInUsed;
            protected set
            {
                if (_vSensorOffsetInUsed == value) return;
                _vSensorOffsetInUsed = value;
                NotifyPropertyChanged();
            }
        }
        bool _HasReset;
        [JsonProperty]
        public bool HasReset
        {
            get => _HasReset;
            protected set
            {
                if (_HasReset == value) return;
                _HasReset = value;
                NotifyPropertyChanged();
            }
        }
        double _FilmVThreshold;
        /// <summary>
        /// Editable settings have no JsonProperty but do have public setters, so PopulateObject
        /// still updates them from received JSON, and Apply sends them back through the mapper.
        /// </summary>
        public double FilmVThreshold
        {
            get => _FilmVThreshold;
            set
            {
                if (_FilmVThreshold == value) return;
                _FilmVThreshold = value;
                NotifyPropertyChanged();
            }
        }
        FilmVSRC _FilmVSrc;
        public FilmVSRC FilmVSrc
        {
            get => _FilmVSrc;
            set
            {
                if (_FilmVSrc == value) return;
                _FilmVSrc = value;
                NotifyPropertyChanged();
            }
        }
        double _Encoder2_mmpp;
        public double Encoder2_mmpp
        {
            get => _Encoder2_mmpp;
            set
            {
                if (_Encoder2_mmpp == value) return;
                _Encoder2_mmpp = value;
                NotifyPropertyChanged();
            }
        }
        double _MmOfR;
        public double MmOfR
        {
            get => _MmOfR;
            set
            {
                if (_MmOfR == value) return;
                _MmOfR = value;
                NotifyPropertyChanged();
            }
        }
        double _VDistanceWithHeader;
        public double VDistanceWithHeader
        {
            get => _VDistanceWithHeader;
            set
            {
                if (_VDistanceWithHeader == value) return;
                _VDistanceWithHeader = value;
                NotifyPropertyChanged();
            }
        }
        double _VSensorOffset;
        public double VSensorOffset
        {
            get => _VSensorOffset;
            set
            {
                if (_VSensorOffset == value) return;
                _VSensorOffset = value;
                NotifyPropertyChanged();
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Raised from PushInfo when info id 2 arrives, with arguments deserialized from that
        /// message's JSON.
        /// </summary>
        public event FilmPosAt01EventHandler FilmPosAt01Event;
        #endregion

        #region constructor
        public FilmPositionDetectServiceClient(uint id) : base(id)
        {
        }

        public FilmPositionDetectServiceClient(uint serviceId, string connName) : base(serviceId, connName)
        {
        }
        #endregion

        #region method
        public void Reset(double filmPos)
        {
            // The position is sent as a bare JSON number, so 12.5 becomes the text 12.5, converted
            // to bytes as the argument of function 0. The parameterless overload calls function 1
            // with no payload.
            var packdata = JsonConvert.SerializeObject(filmPos);
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)0, Converter.StringToBytes(packdata));
        }
        public void Reset()
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)1, null);
        }
        public void ClearResetState()
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)2, null);
        }

        public void SetFilmPosAt01(double filmPos)
        {
            var packdata = JsonConvert.SerializeObject(filmPos);
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)3, Converter.StringToBytes(packdata));
        }
        public void Stop()
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)4, null);
        }

        public void Start()
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)5, null);
        }

        public void Apply()
        {
            // The pack is filled from same-named members of this instance, then serialized to JSON
            // and written as member 0.
            var packdata = Mapper.Map<FILMPOS_OBJ_INTERFACE.Pack_Params>(this);

            var t = JsonConvert.SerializeObject(packdata);
            CurrObjSys.SetValueEx(mConn, mServerID, ID, 0, Converter.StringToBytes(t));
        }

        public override void ConnectNotify(IFConn from)
        {
            base.ConnectNotify(from);

            // After each successful connect both members are re-read so the local copy matches the
            // server. Change reports are then enabled for all 32 mask bits so later changes arrive
            // as pushes.
            if(from.IsConnected)
            {
                CurrObjSys.GetValueEx(mConn, mServerID, ID, 0);

                CurrObjSys.GetValueEx(mConn, mServerID, ID, 1);

                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, 0xFFFFFFFF, SENSE_CONFIG.CHANGE_REPORT);
            }
        }
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            // Members 0 and 1 are both JSON objects populated into this same instance, so each
            // overwrites only the properties its JSON contains. Other member ids are ignored.
            switch (memid)
            {
                case 0:
                    var t1 = Converter.BytesToString(infodata);
                    JsonConvert.PopulateObject(t1, this);
                    break;
                case 1:
                    var t2 = Converter.BytesToString(infodata);
                    JsonConvert.PopulateObject(t2, this);
                    break;
            }
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            switch(infoid)
            {
                // Info id 2 is an event, not a member value, so it returns instead of falling
                // through. Every other info id is treated as a change report and passed to
                // PushGetValue.
                case 2:
                    {
                        var t = Converter.BytesToString(infodata);
                        FilmPosAt01EventArgs eventParam = JsonConvert.DeserializeObject<FilmPosAt01EventArgs>(t);
                        FilmPosAt01Event?.Invoke(this, eventParam);
                    }
                    return;
            }

            PushGetValue(from, srcid, infoid, infodata);
        }
        #endregion
    }
}
