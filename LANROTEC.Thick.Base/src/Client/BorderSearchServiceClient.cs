/*
 * Mirrors the settings and results of a remote object on the client. When the connection comes up
 * it asks for two values and calls SenseConfigEx, and every reply or pushed update is JSON text
 * poured straight onto this object's public properties, whose setters raise change notifications
 * so bound views refresh as the JSON lands. Writing goes the other way in one shot: Apply maps the
 * whole object to a parameter pack and sends it as value 0. GetView is a remote function call
 * whose answer comes back through PushCallFunction to the caller's callback.
 */
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using FObjBase;
using Misc;
using Newtonsoft.Json;
using System;

namespace LANROTEC.Thick.Base.Client
{
    public class BorderSearchServiceClient : FObjServiceClient, IBorderSearchService
    {
        private bool _Enable;
        private bool _IsBreakDetect = true;
        /// <summary>
        /// The four Range fields start as fresh instances, so readers see a non-null value before
        /// the first update arrives.
        /// </summary>
        private Range _Valid = new Range();
        private Range _Border_Backw = new Range();
        private Range _Border_Forw = new Range();
        private Range _Border = new Range();
        private int _Width;
        private int _Mid;
        private DateTime _UpdateTime;
        private bool _TempADBySet;
        private int _TempAD;
        private int _TempRange;
        /// <summary>
        /// These defaults (true, and a percent of 0.02) stand until the server's JSON supplies
        /// other values.
        /// </summary>
        private bool _IsTempRangeByPercent = true;
        private double _TempRangePercent = 0.02;
        private int _N;
        private int _SensorWidth;
        private int _N2;
        private int _N3;
        private int _ProductWidth;

        /// <summary>
        /// Scalar setters return early when the value is unchanged, so repopulating with identical
        /// JSON raises no PropertyChanged for them.
        /// </summary>
        public bool Enable { get=>_Enable; set { if (value == _Enable) return;
                _Enable = value;
                NotifyPropertyChanged("Enable");
            } }
        public bool IsBreakDetect { get=>_IsBreakDetect; set { if (value == _IsBreakDetect) return;
                _IsBreakDetect = value;
                NotifyPropertyChanged("IsBreakDetect");
            } }
        /// <summary>
        /// Range setters have no equality check, so every assignment raises a notification.
        /// </summary>
        public Range Valid { get=>_Valid; set { _Valid = value;
                NotifyPropertyChanged("Valid");
            } }
        public Range Border_Backw { get=>_Border_Backw; set { _Border_Backw = value;
                NotifyPropertyChanged("Border_Backw");
            } }
        public Range Border_Forw { get=>_Border_Forw; set { _Border_Forw = value;
                NotifyPropertyChanged("Border_Forw");
            } }
        public Range Border { get=>_Border; set { _Border = value;
                NotifyPropertyChanged("Border");
            } }
        public int Width { get=>_Width; set {if (value == _Width) return;
                _Width = value;
                NotifyPropertyChanged("Width");
            } }
        public int Mid { get=>_Mid; set {if (value == _Mid) return;
                _Mid = value;
                NotifyPropertyChanged("Mid");
            } }
        /// <summary>
        /// DateTime.Equals compares ticks only, so two values with equal ticks but a different Kind
        /// count as unchanged.
        /// </summary>
        public DateTime UpdateTime { get=>_UpdateTime; set { if (DateTime.Equals(value, _UpdateTime)) return;
                _UpdateTime = value;
                NotifyPropertyChanged("UpdateTime");
            } }
        public bool TempADBySet { get=>_TempADBySet; set { if (value == _TempADBySet) return;
                _TempADBySet = value;
                NotifyPropertyChanged("TempADBySet");
            } }
        public int TempAD { get=>_TempAD; set {if (value == _TempAD) return;
                _TempAD = value;
                NotifyPropertyChanged("TempAD");
            } }
        public int TempRange { get=>_TempRange; set {if (value == _TempRange) return;
                _TempRange = value;
                NotifyPropertyChanged("TempRange");
            } }
        public bool IsTempRangeByPercent { get=>_IsTempRangeByPercent; set { if (value == _IsTempRangeByPercent) return;
                _IsTempRangeByPercent = value;
                NotifyPropertyChanged("IsTempRangeByPercent");
            } }
        public double TempRangePercent { get=>_TempRangePercent; set {if (value == _TempRangePercent) return;
                _TempRangePercent = value;
                NotifyPropertyChanged("TempRangePercent");
            } }
        public int N { get=>_N; set {if (value == _N) return;
                _N = value;
                NotifyPropertyChanged("N");
            } }
        public int SensorWidth { get=>_SensorWidth; set {if (value == _SensorWidth) return;
                _SensorWidth = value;
                NotifyPropertyChanged("SensorWidth");
            } }
        public int N2 { get=>_N2; set { if (value == _N2) return;
                _N2 = value;
                NotifyPropertyChanged("N2");
            } }
        public int N3 { get=>_N3; set { if (value == _N3) return;
                _N3 = value;
                NotifyPropertyChanged("N3");
            } }
        public int ProductWidth { get=>_ProductWidth; set { if (value == _ProductWidth) return;
                _ProductWidth = value;
                NotifyPropertyChanged("ProductWidth");
            } }

        public BorderSearchServiceClient( uint id ) : base( id )
        {

        }

        public BorderSearchServiceClient( uint serviceId, string connName ) : base( serviceId, connName )
        {

        }

        #region IBorderSearchService
        public void GetView( AsyncCBHandler asyncDelegate, object asyncContext )
        {
            // Function 0 is invoked with no arguments; the result is not returned here but reaches
            // PushCallFunction, which invokes the delegate it carries with the caller's context.
            CurrObjSys.CallFunctionEx( mConn, mServerID, ID, 0, null, asyncDelegate, asyncContext );
        }
        public void Apply()
        {
            // The mapper builds the pack from the current values of this object's properties, so
            // set every property first; Apply always sends a full snapshot, never a single field.
            var param = BORDERSEARCH_OBJ_INTERFACE.Mapper.Map<BORDERSEARCH_OBJ_INTERFACE.Pack_Params>( this );
            var s = JsonConvert.SerializeObject( param );
            // Sent as value 0, using the string-to-bytes conversion that PushGetValue reverses on
            // the way in.
            CurrObjSys.SetValueEx( mConn, mServerID, ID, 0, Converter.StringToBytes( s ) );
        }
        #endregion //IBorderSearchService

        #region INetObject

        public override void ConnectNotify( IFConn from )
        {
            base.ConnectNotify( from );

            // Requests run only on connect; a disconnect clears nothing, so the mirrored values
            // keep their last contents.
            if( from.IsConnected ) {
                CurrObjSys.GetValueEx( mConn, mServerID, ID, 0 );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, 1 );
                CurrObjSys.SenseConfigEx( mConn, mServerID, ID, 0xffffffff, SENSE_CONFIG.SC_NONE );
            }
        }

        public override void PushGetValue( IFConn from, uint srcid, ushort memid, byte[] infodata )
        {
            // Both known ids carry JSON for this same object, and PopulateObject sets only the
            // properties present in the text; any other id is ignored.
            switch( memid ) {
                case (ushort)BORDERSEARCH_OBJDATA_TYPE.PARAMS: {
                    var s = Converter.BytesToString( infodata );
                    JsonConvert.PopulateObject( s, this );
                }
                break;
                case (ushort)BORDERSEARCH_OBJDATA_TYPE.VIEW: {
                    var s = Converter.BytesToString( infodata );
                    JsonConvert.PopulateObject( s, this );
                }
                break;
            }
        }
        public override void PushInfo( IFConn from, uint srcid, ushort infoid, byte[] infodata )
        {
            // Pushed infos share the reply handling, so updates sent by the server and requested
            // values change state the same way.
            PushGetValue( from, srcid, infoid, infodata );
        }

        public override void PushCallFunction( IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState )
        {
            switch( funcid ) {
                // The reply JSON becomes a response object that is handed to the callback with the
                // caller's context; a null delegate means the result is dropped.
                case (ushort)BORDERSEARCH_FUNCTION_ID.F_GetView: {
                    var s = Converter.BytesToString( retdata );
                    var retval = JsonConvert.DeserializeObject<BorderSearchGetViewReponse>( s );
                    ((AsyncCBHandler)AsyncDelegate)?.Invoke( AsyncState, retval );
                    break;
                }
                default:
                    break;
            }
        }
        #endregion //INetObject

    }
}
