/*
 * Holds a table of points that pair a raw AD reading with a value, keeps it in step with a remote
 * object, and converts readings to values locally. On connect it calls SenseConfigEx and requests
 * value 0; each CURVE push replaces the correction way, curve type and point list together.
 * AD2Value dispatches on the curve type to linear or logarithmic interpolation between
 * neighbouring points, reading either AD or RevisedAD. SetRevised and Apply form the edit path:
 * the first overwrites AD with RevisedAD in memory, the second sorts the points by value and sends
 * the whole table back.
 */
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using FObjBase;
using Misc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.Thick.Base.Client
{
    public class CurveServiceClient : FObjServiceClient, ICurveService
    {
        private CurveCorrectWay _CorrectWay;
        private CurveType _Flag;
        /// <summary>
        /// Null until the first CURVE push arrives; SetRevised, Apply and AD2Value all dereference
        /// it, so they need a received table.
        /// </summary>
        private List<CurveCell> _Curves;

        public CurveCorrectWay CorrectWay { get=>_CorrectWay; set { if (value == _CorrectWay) return;
                _CorrectWay = value;
                NotifyPropertyChanged("CorrectWay");
            } }
        public CurveType Flag { get=>_Flag; set {if (value == _Flag) return;
                _Flag = value;
                NotifyPropertyChanged("Flag");
            } }
        /// <summary>
        /// No equality check: each assignment, including the one in Apply, raises a notification.
        /// </summary>
        public List<CurveCell> Curves { get => _Curves; set { _Curves = value;
                NotifyPropertyChanged("Curves"); } }

        public CurveServiceClient( uint id ) : base( id )
        {
        }


        public CurveServiceClient( uint serviceId, string connName ) : base( serviceId, connName )
        {
        }

        /// <summary>
        /// 修正曲线 用修正后的AD 替换掉AD
        /// </summary>
        public void SetRevised()
        {
            // Changes each point in place; nothing goes to the server until Apply is called.
            for( int i = 0; i < Curves.Count(); i++ ) {
                Curves[i].AD = Curves[i].RevisedAD;
            }
        }

        public void Apply()
        {
            // Sorting by Value ascending sends an ordered list and also replaces the local list
            // with a new one, firing the Curves notification.
            Curves = Curves.OrderBy( c => c.Value ).ToList();

            var data_to_send = new CURVE_OBJ_INTERFACE.Pack_CurveList();
            data_to_send.list = this.Curves;
            data_to_send.flag = this.Flag;
            data_to_send.correctway = this.CorrectWay;
            var s = JsonConvert.SerializeObject( data_to_send );
            CurrObjSys.SetValueEx( mConn, mServerID, ID, 0, Converter.StringToBytes( s ) );
        }

        // Exponential 方式插值
        private int AD2Value_E( int ad, AD2ValueFlag flag )
        {
            // Two points are needed to build a segment; fewer return -1.
            if( Curves.Count < 2 )
                return -1;

            if( ad < 0 )
                return -1;

            // Math.Log(0) is negative infinity, so a zero reading is raised to 1 to keep the
            // result finite.
            if( ad == 0 )
                ad = 1;

            int j;
            // Finds the first point whose AD is at or below the reading, which presumes AD falls
            // along the list; j then becomes the second point of the segment j-1, j.
            if( flag == AD2ValueFlag.NoRevised ) {
                for( j = 0; j < Curves.Count; j++ ) {
                    if( ad >= Curves[j].AD )
                        break;
                }
            }
            else {
                for( j = 0; j < Curves.Count; j++ ) {
                    if( ad >= Curves[j].RevisedAD )
                        break;
                }
            }

            // Clamping j into 1..Count-1 makes readings beyond either end extrapolate along the
            // first or last segment instead of indexing out of range.
            if( j >= Curves.Count )
                j = Curves.Count - 1;

            if( j == 0 )
                j = 1;

            int value;
            if( flag == AD2ValueFlag.NoRevised ) {
                // Fits value = d2 * ln(ad) + d3 through the two points. Example: AD 1000 and 100
                // with values 0 and 10 give d2 ≈ -4.343 and d3 ≈ 30.0, so ad 316 (j=1) yields ≈
                // 5.004, truncated to 5.
                double d0 = Math.Log( Curves[j].AD ) - Math.Log( Curves[j - 1].AD );
                double d1 = Curves[j].Value - Curves[j - 1].Value;
                double d2 = d1 / d0;
                double d3 = Curves[j - 1].Value - Math.Log( Curves[j - 1].AD ) * d2;
                value = (int)( Math.Log( ad ) * d2 + d3 );
            }
            else {
                // Same fit with RevisedAD as the segment ends; the reading itself is used
                // unchanged.
                double d0 = Math.Log( Curves[j].RevisedAD ) - Math.Log( Curves[j - 1].RevisedAD );
                double d1 = Curves[j].Value - Curves[j - 1].Value;
                double d2 = d1 / d0;
                double d3 = Curves[j - 1].Value - Math.Log( Curves[j - 1].RevisedAD ) * d2;
                value = (int)( Math.Log( ad ) * d2 + d3 );
            }
            return value;
        }
        
        /// <summary>
        /// 线性插值
        /// </summary>
        /// <param name="ad"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        private int AD2Value_Line( int ad, AD2ValueFlag flag )
        {
            // Same guards as the logarithmic path: fewer than two points or a negative reading
            // returns -1, and zero is raised to 1.
            if( Curves.Count < 2 )
                return -1;

            if( ad < 0 )
                return -1;

            if( ad == 0 )
                ad = 1;

            int j, value;
            // is_increasing stays true unless the first AD is below the second; true searches for
            // the first point at or below the reading, false for the first at or above it.
            bool is_increasing = true;
            if( Curves[0].AD < Curves[1].AD )
                is_increasing = false;

            if( flag == AD2ValueFlag.NoRevised ) {
                if( is_increasing ) {
                    for( j = 0; j < Curves.Count; j++ ) {
                        if( ad >= Curves[j].AD )
                            break;
                    }
                }
                else {
                    for( j = 0; j < Curves.Count; j++ ) {
                        if( ad <= Curves[j].AD )
                            break;
                    }
                }

                if( j >= Curves.Count )
                    j = Curves.Count - 1;

                if( j == 0 )
                    j = 1;

                // Straight line through points j-1 and j. Example: AD 1000, 500, 100 with values
                // 0, 5, 10 and ad 300 stop at j=2; d2 = 5 / -400 = -0.0125, d3 = 5 + 6.25 = 11.25,
                // so 300 * -0.0125 + 11.25 = 7.5.
                double d0 = Curves[j].AD - Curves[j - 1].AD;
                double d1 = Curves[j].Value - Curves[j - 1].Value;
                double d2 = d1 / d0;
                double d3 = Curves[j - 1].Value - Curves[j - 1].AD * d2;
                // The (int) cast truncates toward zero, so 7.5 becomes 7 rather than being
                // rounded.
                value = (int)( ad * d2 + d3 );
                return value;
            }
            else {
                // The search direction here still comes from the AD test above, while the
                // comparisons and the fit use RevisedAD.
                if( is_increasing ) {
                    for( j = 0; j < Curves.Count; j++ ) {
                        if( ad >= Curves[j].RevisedAD )
                            break;
                    }
                }
                else {
                    for( j = 0; j < Curves.Count; j++ ) {
                        if( ad <= Curves[j].RevisedAD )
                            break;
                    }
                }

                if( j >= Curves.Count )
                    j = Curves.Count - 1;

                if( j == 0 )
                    j = 1;

                double d0 = Curves[j].RevisedAD - Curves[j - 1].RevisedAD;
                double d1 = Curves[j].Value - Curves[j - 1].Value;
                double d2 = d1 / d0;
                double d3 = Curves[j - 1].Value - Curves[j - 1].RevisedAD * d2;
                value = (int)( ad * d2 + d3 );
                return value;
            }
        }

        #region INetObject

        public int AD2Value( int ad, AD2ValueFlag flag )
        {
            // Only CurveType.Line selects linear interpolation; any other flag uses the
            // logarithmic form.
            switch( Flag ) {
                case CurveType.Line:
                    return AD2Value_Line( ad, flag );
                default:
                    return AD2Value_E( ad, flag );
            }
        }

        public override void ConnectNotify( IFConn from )
        {
            base.ConnectNotify( from );

            if( from.IsConnected ) {
                CurrObjSys.SenseConfigEx( mConn, mServerID, ID, 0xffffffff, SENSE_CONFIG.SC_NONE );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, 0 );
            }
        }

        public override void PushGetValue( IFConn from, uint srcid, ushort memid, byte[] infodata )
        {
            // Requested values and pushed infos share one handler.
            PushInfo( from, srcid, memid, infodata );
        }
        public override void PushInfo( IFConn from, uint srcid, ushort infoid, byte[] infodata )
        {
            switch( infoid ) {
                case (ushort)CURVE_OBJDATA_TYPE.CURVE: {
                    var s = Converter.BytesToString( infodata );
                    // The pack replaces all three properties together; CorrectWay and Flag notify
                    // only when they change, while Curves always notifies because the list is
                    // replaced.
                    var pack = JsonConvert.DeserializeObject<CURVE_OBJ_INTERFACE.Pack_CurveList>( s );
                    CorrectWay = pack.correctway;
                    Flag = pack.flag;
                    Curves = pack.list;
                }
                break;
            }
        }
        #endregion //INetObject
    }
}
