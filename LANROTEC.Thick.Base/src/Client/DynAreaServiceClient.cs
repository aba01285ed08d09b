/*
 * Keeps a single DynArea instance in step with a remote object. On connect it records the
 * connection state, requests eight values and calls SenseConfigEx, and every reply or push is JSON
 * merged into that instance. Because the instance is never replaced, anything bound to DynArea
 * keeps seeing updates, and which fields change depends only on the keys present in each message.
 */
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using FObjBase;
using Misc;
using Newtonsoft.Json;

namespace LANROTEC.Thick.Base.Client
{
    public class DynAreaServiceClient : FObjServiceClient, IDynAreaService
    {
        /// <summary>
        /// Read-only and created once; PopulateObject updates it in place rather than swapping it.
        /// </summary>
        public DynArea DynArea { get; } = new DynArea();

        public DynAreaServiceClient( uint serviceId ) : base( serviceId )
        {
        }

        public DynAreaServiceClient( uint serviceId, string connName ) : base( serviceId, connName )
        {
        }
        #region INetObject

        public override void ConnectNotify( IFConn from )
        {
            base.ConnectNotify( from );
            // Set on both connect and disconnect, so DynArea can reflect a lost link while its
            // other values keep their last contents.
            DynArea.ServerIsConnected = from.IsConnected;
            if( from.IsConnected ) {
                // Requests ids 0, 1, 2, 6, 7, 5, 4 and 8 in that order; each reply arrives through
                // PushGetValue and is forwarded to PushInfo.
                CurrObjSys.GetValueEx( mConn, mServerID, ID, 0 );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, 1 );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, 2 );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, 6 );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, 7 );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, 5 );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, 4 );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, 8 );
                CurrObjSys.SenseConfigEx( mConn, mServerID, ID, 0xffffffff, SENSE_CONFIG.SC_NONE );
            }
        }

        public override void PushGetValue( IFConn from, uint srcid, ushort memid, byte[] infodata )
        {
            PushInfo( from, srcid, memid, infodata );
        }
        public override void PushInfo( IFConn from, uint srcid, ushort infoid, byte[] infodata )
        {
            // Every listed id is handled identically, merging its JSON into DynArea; an id that is
            // not listed is ignored without error.
            switch( infoid ) {
                case (ushort)DYNAREA_OBJDATA_TYPE.CORRECTING: {
                    var s = Converter.BytesToString( infodata );
                    JsonConvert.PopulateObject( s, DynArea );
                }
                break;
                case (ushort)DYNAREA_OBJDATA_TYPE.FOLLOWWAY: {
                    var s = Converter.BytesToString( infodata );
                    JsonConvert.PopulateObject( s, DynArea );
                }
                break;
                case (ushort)DYNAREA_OBJDATA_TYPE.CORRECTSTATE: {
                    var s = Converter.BytesToString( infodata );
                    JsonConvert.PopulateObject( s, DynArea );
                }
                break;
                case (ushort)DYNAREA_OBJDATA_TYPE.RANGE: {
                    var s = Converter.BytesToString( infodata );
                    JsonConvert.PopulateObject( s, DynArea );
                }
                break;
                case (ushort)DYNAREA_OBJDATA_TYPE.CORRECTRANGE: {
                    var s = Converter.BytesToString( infodata );
                    JsonConvert.PopulateObject( s, DynArea );
                }
                break;
                case (ushort)DYNAREA_OBJDATA_TYPE.DISABLERANGE: {
                    var s = Converter.BytesToString( infodata );
                    JsonConvert.PopulateObject( s, DynArea );
                }
                break;
                case (ushort)DYNAREA_OBJDATA_TYPE.MAXMODIFYVALUE: {
                    var s = Converter.BytesToString( infodata );
                    JsonConvert.PopulateObject( s, DynArea );
                }
                break;
                case (ushort)DYNAREA_OBJDATA_TYPE.DYNAREA: {
                    var s = Converter.BytesToString( infodata );
                    JsonConvert.PopulateObject( s, DynArea );
                }
                break;
            }
        }
        #endregion //INetObject
    }
}
