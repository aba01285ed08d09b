/*
 * Defines the id numbers and data packs for several gauge objects: bolt map, border search, film
 * position, coating segment, curve and dynamic area. Packs that implement IPack write their fields
 * into a byte array with ToBytes and rebuild them with TryParse, which returns false when the
 * buffer is too short or a count is out of range. The other packs only carry fields, and the two
 * border search packs get an AutoMapper mapper that fills them from IBorderSearchService.
 * Pack_StringList and Pack_String share one layout for text: a 4-byte byte length followed by the
 * encoded bytes.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Misc;
using FObjBase;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    /// <summary>
    /// Ids for the bolt map object. Values repeat across the call, set and push groups (GET_PARAMS,
    /// SET_PARAMS and PUSH_PARAMS are all 0), so an id only has meaning together with the kind of
    /// request it is used for.
    /// </summary>
    public class BOLTMAP_OBJ_INTERFACE
    {
        #region Call Memeber Id-Func Id
        public const ushort GET_PARAMS = 0;
        public const ushort GET_BORDERPARAMS = 1;
        public const ushort GET_BOLTSINFO = 2;
        #endregion

        #region Set Member Id-Func Id
        public const ushort SET_PARAMS = 0;
        public const ushort SET_BORDERPARAMS = 1;
        #endregion

        #region Push Member Id-Func Id
        /// <summary>
        /// Push ids mirror the call ids, so PUSH_BOLTSINFO and GET_BOLTSINFO are both 2, while
        /// bolts info has no set id.
        /// </summary>
        public const ushort PUSH_PARAMS = 0;
        public const ushort PUSH_BORDERPARAMS = 1;
        public const ushort PUSH_BOLTSINFO = 2;
        #endregion

        /// <summary>
        /// Bolt map layout: boltNo1st as 4 bytes, the bolt count as 4 bytes, then each Misc.Range
        /// back to back. TryParse reads each range as exactly 8 bytes, so Range.ToBytes has to
        /// produce 8 bytes for the two sides to agree.
        /// </summary>
        public class Pack_Params : IPack
        {
            /// <summary>
            /// 第一个螺栓编号
            /// </summary>
            public int boltNo1st;
            /// <summary>
            /// 螺栓列表 BoltMap.Range[] ...
            /// </summary>
            public Misc.Range[] bolts;

            /// <summary>
            /// bolts must be set before calling, because the count comes from the array. With 8
            /// bytes per range, a 3-bolt map gives 4 + 4 + 3 * 8 = 32 bytes.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> list = new List<byte>();
                list.AddRange(BitConverter.GetBytes(boltNo1st));
                int nBolts = bolts.Count();
                list.AddRange(BitConverter.GetBytes(nBolts));
                for (int i = 0;i < nBolts;++i)
                {
                    list.AddRange(bolts[i].ToBytes());
                }

                return list.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // Eight bytes cover the two integer headers; anything shorter cannot hold even an
                // empty bolt list.
                if (value.Length < 8)
                    return false;

                int index = 0;
                // Fields are assigned as they are read, so boltNo1st already changes even when the
                // count check below fails and false is returned.
                boltNo1st = BitConverter.ToInt32(value, index);
                index += 4;

                int nBolts = BitConverter.ToInt32(value, index);
                index += 4;
                // Rejects negative counts and counts that the remaining bytes cannot hold at 8
                // bytes per range. With a 24-byte buffer, 16 bytes remain, so any count above 2
                // fails before the array is allocated. Bytes after the last range are ignored.
                if (nBolts < 0 || nBolts > (value.Length - index) / 8)
                    return false;
                bolts = new Misc.Range[nBolts];
                for (int i = 0; i < nBolts; ++i)
                {
                    bolts[i] = new Misc.Range();
                    // The count check above guarantees that 8 bytes remain for every range read
                    // here.
                    bolts[i].TryParse(value, index);
                    index += 8;
                }

                return true;
            }

        }

        /// <summary>
        /// Border settings as four 4-byte integers in declaration order, 16 bytes in all, with
        /// bordertype sent as an int.
        /// </summary>
        public class Pack_BorderParams : IPack
        {
            /// <summary>
            /// 边界类型：板，偏离，自动，手动
            /// </summary>
            public Common.BORDER_TYPE bordertype;
            /// <summary>
            /// 手动边界时的起始螺栓编号
            /// </summary>
            public int borderboltno_b;
            /// <summary>
            /// 手动边界时的结束螺栓编号
            /// </summary>
            public int borderboltno_e;
            /// <summary>
            /// 用于变板速时的螺栓边界平滑
            /// </summary>
            public int smooth;

            public byte[] ToBytes()
            {
                List<byte> list = new List<byte>();
                // Casting bordertype to int fixes its size at 4 bytes whatever the enum's
                // underlying type. The casts on the three int fields leave their values and size
                // unchanged.
                list.AddRange(BitConverter.GetBytes((int)this.bordertype));
                list.AddRange(BitConverter.GetBytes((int)this.borderboltno_b));
                list.AddRange(BitConverter.GetBytes((int)this.borderboltno_e));
                list.AddRange(BitConverter.GetBytes((int)this.smooth));

                return list.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // All 16 bytes must be present, and extra bytes are ignored. The int read back for
                // bordertype is cast without checking that it names a defined BORDER_TYPE member.
                if (value.Length < 16)
                    return false;
                int index = 0;
                bordertype = (Common.BORDER_TYPE)BitConverter.ToInt32(value, index);
                index += 4;
                borderboltno_b = BitConverter.ToInt32(value, index);
                index += 4;
                borderboltno_e = BitConverter.ToInt32(value, index);
                index += 4;
                smooth = BitConverter.ToInt32(value, index);
                index += 4;

                return true;
            }
        }

        /// <summary>
        /// Bolt geometry as five 4-byte integers in declaration order, 20 bytes in total, which is
        /// the size TryParse requires.
        /// </summary>
        public class Pack_BoltsInfo : IPack
        {
            /// <summary>
            /// 最后一根螺栓编号
            /// </summary>
            public int LastBoltNo;
            /// <summary>
            /// 螺栓节距[mm]
            /// </summary>
            public int BoltInterval;
            /// <summary>
            /// 螺栓宽度[mm]
            /// </summary>
            public int BoltWidth;
            /// <summary>
            /// 有效起始位置
            /// </summary>
            public int PosBegin;
            /// <summary>
            /// 有效结束位置
            /// </summary>
            public int PosEnd;

            public byte[] ToBytes()
            {
                List<byte> list = new List<byte>();
                list.AddRange(BitConverter.GetBytes(LastBoltNo));
                list.AddRange(BitConverter.GetBytes(BoltInterval));
                list.AddRange(BitConverter.GetBytes(BoltWidth));
                list.AddRange(BitConverter.GetBytes(PosBegin));
                list.AddRange(BitConverter.GetBytes(PosEnd));

                return list.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 4 * 5 is one 4-byte slot for each of the five fields. A shorter buffer fails
                // before any field is touched.
                if (value.Length < 4 * 5)
                    return false;
                int index = 0;
                LastBoltNo = BitConverter.ToInt32(value, index);
                index += 4;
                BoltInterval = BitConverter.ToInt32(value, index);
                index += 4;
                BoltWidth = BitConverter.ToInt32(value, index);
                index += 4;
                PosBegin = BitConverter.ToInt32(value, index);
                index += 4;
                PosEnd = BitConverter.ToInt32(value, index);
                index += 4;

                return true;
            }
        }

    }

    /// <summary>
    /// Enum values reuse the border search call ids, so PARAMS is 0 and VIEW is 1 (GET_STATE).
    /// </summary>
    public enum BORDERSEARCH_OBJDATA_TYPE : ushort { PARAMS = BORDERSEARCH_OBJ_INTERFACE.GET_PARAMS, VIEW = BORDERSEARCH_OBJ_INTERFACE.GET_STATE }
    /// <summary>
    /// F_GetView takes CALL_GETVIEW, which is 0, the same number as PARAMS in the enum above; the
    /// two enums share numbers, so a value only makes sense together with its enum type.
    /// </summary>
    public enum BORDERSEARCH_FUNCTION_ID : ushort { F_GetView = BORDERSEARCH_OBJ_INTERFACE.CALL_GETVIEW }

    public class BORDERSEARCH_OBJ_INTERFACE
    {
        /// <summary>
        /// The MEMID_ constants repeat the GET_ and CALL_ values under other names. C# lets a
        /// constant refer to constants declared further down the class.
        /// </summary>
        public const ushort MEMID_PARAMS = GET_PARAMS;
        public const ushort MEMID_STATE = GET_STATE;
        public const ushort MEMID_GETVIEW = CALL_GETVIEW;
        #region Call Member Id -FuncId
        public const ushort GET_PARAMS = 0;
        public const ushort GET_STATE = 1;
        #endregion

        #region Set Member Id - FuncId
        public const ushort SET_PARAMS = 0;
        #endregion

        #region Push Member Id - FuncId
        public const ushort PUSH_PARAMS = 0;
        public const ushort PUSH_STATE = 1;
        #endregion

        #region Call FuncId
        public const ushort CALL_GETVIEW = 0;
        #endregion

        /// <summary>
        /// Built once when the class is first used. AutoMapper copies members whose names match
        /// between IBorderSearchService and each pack, so a pack field keeps its default value
        /// unless the service exposes a member with a matching name.
        /// </summary>
        public static AutoMapper.Mapper Mapper { get; } = new AutoMapper.Mapper(new AutoMapper.MapperConfiguration(c =>
        {
            c.CreateMap<LANROTEC.Thick.Base.IService.IBorderSearchService, Pack_Params>();
            c.CreateMap<LANROTEC.Thick.Base.IService.IBorderSearchService, Pack_State>();
        }));
        
        /// <summary>
        /// Border search settings as a plain field holder with no ToBytes or TryParse. Mapper is
        /// configured to fill it from the service.
        /// </summary>
        public class Pack_Params
        {
            /// <summary>
            /// 是否使用
            /// </summary>
            public bool Enable;
            /// <summary>
            /// 有效范围，在此范围内判定宽度
            /// </summary>
            public Misc.Range Valid;
            /// <summary>
            /// AD门限值
            /// 是否手动设定薄膜AD门限值
            /// 
            /// </summary>
            public bool TempADBySet;
            /// <summary>
            /// 设定的AD门限值
            /// </summary>
            public int TempAD;
            /// <summary>
            /// 自动增益AD门限 = (AD增益区间).Average()
            /// </summary>
            public int TempRange;
            /// <summary>
            /// 终点的n个点的平均AD大于等于 TEMP+5
            /// </summary>
            public int N;
            /// <summary>
            /// 框架超出视野个数
            /// </summary>
            public int SensorWidth;
            /// <summary>
            /// 起点下一个的n2个点
            /// </summary>
            public int N2;
            /// <summary>
            /// 终点之前的n3个点
            /// </summary>
            public int N3;
            /// <summary>
            /// 是否检查膜破
            /// </summary>
            public bool IsBreakDetect;
            /// <summary>
            /// 是否采用setad
            /// </summary>
            public bool IsTempRangeByPercent;
            /// <summary>
            /// 当setad无效，自动追踪需要的百分比
            /// </summary>
            public double TempRangePercent;
        }
        /// <summary>
        /// Border search result snapshot with no byte form of its own. Mapper is configured to fill
        /// it from the same service as Pack_Params.
        /// </summary>
        public class Pack_State
        {
            /// <summary>
            /// 薄膜前端位置
            /// </summary>
            public Misc.Range Border_Forw;
            /// <summary>
            /// 薄膜后端位置
            /// </summary>
            public Misc.Range Border_Backw;
            /// <summary>
            /// 有效边界
            /// </summary>
            public Misc.Range Border;
            /// <summary>
            /// 薄膜宽度
            /// </summary>
            public int Width;
            /// <summary>
            /// 薄膜左右边部分中心
            /// </summary>
            public int Mid;
            /// <summary>
            /// 数据更新时间
            /// </summary>
            public DateTime UpdateTime;
            /// <summary>
            /// 产品视野内尺寸宽度[境界内尺寸] = Width + AD门限板厚度
            /// </summary>
            public int ProductWidth;
        }
    }

    /// <summary>
    /// Film position ids. Call function ids 0 to 5 cover reset, clear, zeroing the position, stop
    /// and start, and PUSH_FilmPosAt01Event adds push id 2 next to params and state.
    /// </summary>
    public class FILMPOS_OBJ_INTERFACE
    {
        #region Call Member Id - FuncId
        public const ushort GET_PARAMS = 0;
        public const ushort GET_STATE = 1;
        #endregion

        #region Set Member Id - FuncId
        public const ushort SET_PARAMS = 0;
        #endregion

        #region Push Member Id - FuncId
        public const ushort PUSH_PARAMS = 0;
        public const ushort PUSH_STATE = 1;
        public const ushort PUSH_FilmPosAt01Event = 2;
        #endregion

        #region Call FuncId
        public const ushort CALL_RESET = 0;
        public const ushort CALL_RESET_2 = 1;
        public const ushort CALL_CLEAR_RESET = 2;
        /// <summary>
        /// 把薄膜的当前位置当做0
        /// </summary>
        public const ushort CALL_SET_FILMPOS_AT01 = 3;
        public const ushort CALL_STOP = 4;
        public const ushort CALL_START = 5;
        #endregion

        public class Pack_Params
        {
            /// <summary>
            /// 膜阈值
            /// </summary>
            public double FilmVThreshold;
            /// <summary>
            /// 速度来源
            /// </summary>
            public Common.FilmVSRC FilmVSrc;
            /// <summary>
            /// 编码器比例尺
            /// </summary>
            public double Encoder2_mmpp;
            /// <summary>
            /// r对应的mm数
            /// </summary>
            public double MmOfR;
            /// <summary>
            /// 薄膜上端部到速度测量点的距离
            /// </summary>          
            public double VDistanceWithHeader;
            /// <summary>
            /// 传感器偏置
            /// </summary>            
            public double VSensorOffset;
        }

        public class Pack_State
        {
            /// <summary>
            /// 实际速度值
            /// </summary>
            public double FilmVelocity;
            /// <summary>
            /// 薄膜位置
            /// </summary>
            public double FilmPosition;
            /// <summary>
            /// 薄膜位置运算线程已运行标志
            /// </summary>
            public bool IsRunning;
            /// <summary>
            /// 薄膜上端部到速度测量点的距离
            /// </summary>   
            public double VDistanceWithHeaderInUsed;
            /// <summary>
            /// 传感器偏置
            /// </summary>    
            public double VSensorOffsetInUsed;
            /// <summary>
            /// 运算已重置
            /// </summary>
            public bool HasReset;
        }
    }

    /// <summary>
    /// A list of strings as a 4-byte count followed, for each string, by a 4-byte byte length and
    /// the bytes from Converter.StringToBytes. TryParse fills the existing list instance, creating
    /// one only if it is null.
    /// </summary>
    public class Pack_StringList
    {
        public List<string> list;

        /// <summary>
        /// list must be non-null. The prefix counts encoded bytes, not characters, so the reader
        /// can step over each string by that length; an empty list gives just the 4 count bytes.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> bytelist = new List<byte>();
            bytelist.AddRange(BitConverter.GetBytes(list.Count()));
            byte[] barr;
            for(int i=0;i<list.Count();++i)
            {
                barr = Converter.StringToBytes(list[i]);
                bytelist.AddRange(BitConverter.GetBytes(barr.Count()));
                bytelist.AddRange(barr);
            }
            return bytelist.ToArray();
        }
        public bool TryParse(byte[] value)
        {
            // base_index tracks the smallest buffer length that the data read so far requires: 4
            // for the count, then 4 for each string prefix, then each string's bytes as they are
            // reached.
            int base_index = 4;
            if (value.Length < base_index)
                return false;
            int index = 0;
            int count = BitConverter.ToInt32(value, index);
            index += 4;
            // Every string needs at least its 4-byte prefix, so a count above (Length - 4) / 4
            // cannot fit. This bound also keeps count * 4 below from overflowing.
            if (count < 0 || count > (value.Length - base_index) / 4)
                return false;
            base_index += (count * 4);
            if (value.Length < base_index)
                return false;
            // The list is cleared before any string is read, so a parse that fails partway leaves
            // it holding only the strings read before the failure.
            if (list == null)
                list = new List<string>();
            list.Clear();
            for (int i = 0; i < count; ++i)
            {
                int str_count = BitConverter.ToInt32(value, index);
                index += 4;
                // Worked case: an 11-byte buffer with count 1 and a length prefix of 3 starts
                // base_index at 4, raises it to 8 for the prefix, and accepts the 3 string bytes
                // because 3 is not more than 11 - 8.
                if (str_count < 0 || str_count > value.Length - base_index)
                    return false;
                base_index += str_count;
                if (value.Length < base_index)
                    return false;
                string str = Converter.BytesToString(value, index, str_count);
                index += str_count;
                list.Add(str);
            }
            return true;

        }
    }
    /// <summary>
    /// One string as a 4-byte byte length followed by its encoded bytes. A null string is written
    /// as length 0 with no bytes after it.
    /// </summary>
    public class Pack_String
    {
        public string data;

        /// <summary>
        /// If Converter.StringToBytes gives no bytes for an empty string, that string also encodes
        /// as length 0 and comes back from TryParse as null.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> list = new List<byte>();
            if(data != null)
            {
                byte[] barr = Converter.StringToBytes(data);
                list.AddRange(BitConverter.GetBytes(barr.Length));
                list.AddRange(barr);
            }
            else
            {
                list.AddRange(BitConverter.GetBytes((int)0));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Reads the prefix at the start of value and checks that the declared length fits after
        /// the 4 prefix bytes. A length of 0 or below sets data to null.
        /// </summary>
        public bool TryParse(byte[] value, int index, int count)
        {
            int base_index = 4;
            if (value.Length < base_index)
                return false;
            int cur_index = 0;
            int str_count = BitConverter.ToInt32(value, cur_index);
            cur_index += 4;
            if (str_count > value.Length - base_index)
                return false;
            base_index += str_count;
            if (value.Length < base_index)
                return false;
            if (str_count > 0)
            {
                data = Converter.BytesToString(value, cur_index, str_count);
                cur_index += str_count;
            }
            else
                data = null;
        

            return true;
        }

        /// <summary>
        /// Passes the whole buffer, with offset 0 and its full length.
        /// </summary>
        public bool TryParse(byte[] value)
        {
            return TryParse(value, 0, value.Length);
        }

    }


    /// <summary>
    /// Coating segment ids. CALL_GETRECENT is 1 in the call-function group, while GET_PROFILE,
    /// SET_PROFILE and PUSH_PROFILE also use 1 in their own groups.
    /// </summary>
    public class COATINGSEGMENT_OBJ_INTERFACE
    {
        #region Call Id
        public const ushort GET_PARAMS = 0;
        public const ushort GET_PROFILE = 1;
        public const ushort GET_LAST = 2;
        #endregion

        #region Set Id
        public const ushort SET_PARAMS = 0;
        public const ushort SET_PROFILE = 1;
        #endregion

        #region Push Id
        public const ushort PUSH_PARAMS = 0;
        public const ushort PUSH_PROFILE = 1;
        public const ushort PUSH_LAST = 2;
        #endregion

        #region Func Id
        public const ushort CALL_GETRECENT = 1;
        #endregion

        /// <summary>
        /// Fixed 30-byte layout: enable and enSave as one byte each (BitConverter writes a bool as
        /// a single byte), saveCnt, recentCnt and inIdxOfVSide as 4-byte ints, then the two
        /// tolerances as 8-byte doubles.
        /// </summary>
        public class Pack_Params : IPack
        {
            public bool enable;
            public bool enSave;
            public int saveCnt;
            public int recentCnt;

            #region For VSide
            public int inIdxOfVSide;
            public double warningtol_total;
            public double warningtol_distance;
            #endregion
            public byte[] ToBytes()
            {
                List<byte> list = new List<byte>();
                list.AddRange(BitConverter.GetBytes(this.enable));
                list.AddRange(BitConverter.GetBytes(this.enSave));
                list.AddRange(BitConverter.GetBytes(this.saveCnt));
                list.AddRange(BitConverter.GetBytes(this.recentCnt));
                list.AddRange(BitConverter.GetBytes(this.inIdxOfVSide));
                list.AddRange(BitConverter.GetBytes(this.warningtol_total));
                list.AddRange(BitConverter.GetBytes(this.warningtol_distance));

                return list.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 1 + 1 + 4 + 4 + 4 + 8 + 8 = 30, exactly the size ToBytes produces. Fields must
                // be read in the same order they are written.
                if (value.Length < 1 + 1 + 4 + 4 + 4 + 8 + 8)
                    return false;
                int index = 0;
                // BitConverter.ToBoolean treats any nonzero byte as true.
                enable = BitConverter.ToBoolean(value, index);
                index += 1;
                enSave = BitConverter.ToBoolean(value, index);
                index += 1;
                saveCnt = BitConverter.ToInt32(value, index);
                index += sizeof(int);
                recentCnt = BitConverter.ToInt32(value, index);
                index += sizeof(int);

                inIdxOfVSide = BitConverter.ToInt32(value, index);
                index += sizeof(int);
                warningtol_total = BitConverter.ToDouble(value, index);
                index += sizeof(double);
                warningtol_distance = BitConverter.ToDouble(value, index);
                index += sizeof(double);

                return true;
            }
        }

        /// <summary>
        /// Coating history records as a 4-byte count followed by each record's own bytes. Records
        /// can differ in length, so each one reports how much it consumed.
        /// </summary>
        public class Pack_Recent : IPack
        {
            public LanrotecData_CoatingSegmentHistory[] data;

            /// <summary>
            /// data must be non-null, and the count written is the array length.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> list = new List<byte>();
                list.AddRange(BitConverter.GetBytes(data.Count()));
                for (int i = 0; i < data.Count(); ++i)
                {
                    list.AddRange(data[i].ToBytes());
                }

                return list.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                int base_index = 4;
                if (value.Length < base_index)
                    return false;
                int index = 0;
                int count = BitConverter.ToInt32(value, index);
                index += 4;
                // Only a negative count is rejected before the loop; count is not compared with
                // the buffer length.
                if (count < 0)
                    return false;
                List<LanrotecData_CoatingSegmentHistory> items = new List<LanrotecData_CoatingSegmentHistory>();
                for(int i = 0;i<count;++i)
                {
                    LanrotecData_CoatingSegmentHistory item = new LanrotecData_CoatingSegmentHistory();
                    items.Add(item);
                    int len;
                    // Each record returns through len the number of bytes it read, which moves
                    // index on to the next record. If a record fails, data is still set to the
                    // records before it plus the failed one, and false is returned.
                    if (!item.TryParse(value, index, out len))
                    {
                        data = items.ToArray();
                        return false;
                    }
                    index += len;
                    base_index += len;
                }
                data = items.ToArray();

                return true;
            }
        }
    }

    /// <summary>
    /// CURVE takes the value of GET_CURVELIST, which is 0.
    /// </summary>
    public enum CURVE_OBJDATA_TYPE : ushort { CURVE = CURVE_OBJ_INTERFACE.GET_CURVELIST }

    public class CURVE_OBJ_INTERFACE
    {
        public const ushort MEMID_CURVELIST = GET_CURVELIST;
        #region Call Id
        public const ushort GET_CURVELIST = 0;
        #endregion

        #region Set Id
        public const ushort SET_CURVELIST = 0;
        #endregion

        #region Push Id
        public const ushort PUSH_CURVELIST = 0;
        #endregion



        /// <summary>
        /// Holds the curve correction way, the curve type and the list of curve cells. It has no
        /// ToBytes or TryParse.
        /// </summary>
        public class Pack_CurveList
        {
            /// <summary>
            /// 曲线修正的方式
            /// </summary>
            public Common.CurveCorrectWay correctway;
            /// <summary>
            /// 曲线类型
            /// </summary>
            public Common.CurveType flag;
            /// <summary>
            /// 曲线组
            /// </summary>
            public List<Common.CurveCell> list;
        }

    }

    /// <summary>
    /// Each member takes its number from a DYNAREA_OBJ_INTERFACE call id, for example RANGE is 4
    /// through GET_IO and DYNAREA is 8 through GET_POSITION2. The member names do not follow the id
    /// names, so match members by value.
    /// </summary>
    public enum DYNAREA_OBJDATA_TYPE : ushort
    {
        CORRECTING = DYNAREA_OBJ_INTERFACE.GET_ADPOS,
        FOLLOWWAY = DYNAREA_OBJ_INTERFACE.GET_SCANINFO,
        CORRECTSTATE = DYNAREA_OBJ_INTERFACE.GET_CONTROLLER_STATE,
        RANGE = DYNAREA_OBJ_INTERFACE.GET_IO,
        CORRECTRANGE = DYNAREA_OBJ_INTERFACE.GET_SYSTEM,
        DISABLERANGE = DYNAREA_OBJ_INTERFACE.GET_PROFILE,
        MAXMODIFYVALUE = DYNAREA_OBJ_INTERFACE.GET_BOLTMAP,
        DYNAREA = DYNAREA_OBJ_INTERFACE.GET_POSITION2
    }

    public class DYNAREA_OBJ_INTERFACE
    {
        public const ushort MEMID_GETADPOS = GET_ADPOS;
        public const ushort MEMID_GETSCANINFO = GET_SCANINFO;
        public const ushort MEMID_GETCONTROLLERSTATE = GET_CONTROLLER_STATE;
        public const ushort MEMID_GETIO = GET_IO;
        public const ushort MEMID_GETSYSTEM = GET_SYSTEM;
        public const ushort MEMID_GETPROFILE = GET_PROFILE;
        public const ushort MEMID_GETBOLTMAP = GET_BOLTMAP;
        public const ushort MEMID_POSITION2 = GET_POSITION2;
        #region Member Id
        /// <summary>
        /// The ids skip 3, and each PUSH_ id equals the GET_ id with the same suffix, so a member
        /// is pushed under the same number it is read by.
        /// </summary>
        public const ushort GET_ADPOS = 0;
        public const ushort GET_SCANINFO = 1;
        public const ushort GET_CONTROLLER_STATE = 2;
        public const ushort GET_IO = 4;
        public const ushort GET_SYSTEM = 5;
        public const ushort GET_PROFILE = 6;
        public const ushort GET_BOLTMAP = 7;
        public const ushort GET_POSITION2 = 8;
        public const ushort PUSH_ADPOS = 0;
        public const ushort PUSH_SCANINFO = 1;
        public const ushort PUSH_CONTROLLER_STATE = 2;
        public const ushort PUSH_IO = 4;
        public const ushort PUSH_SYSTEM = 5;
        public const ushort PUSH_PROFILE = 6;
        public const ushort PUSH_BOLTMAP = 7;
        public const ushort PUSH_POSITION2 = 8;
        #endregion

        #region Member Description
        /// <summary>
        /// AD采集参数 Member Id
        /// 参数：包装数据 Pack_GetADPos
        /// </summary>
        public class Pack_GetADPos
        {
            /// <summary>
            /// 板厚
            /// [mm]
            /// </summary>
            public int Thick;
            //
            // Summary:
            //     位置
            //     该位置是距离光源的距离
            //     [四分之一微米]      
            public int Position;
            /// <summary>
            /// 螺栓编号
            /// [1起始]
            /// </summary>
            public int BoltIndex;
            /// <summary>
            /// 微分板厚
            /// Position移动计算出的平均AD
            /// </summary>
            public int AD;
        }

        public class Pack_Position2
        {
            public int Position2;
        }

        /// <summary>
        /// 扫描仪信息 Member Id
        /// 参数：包装数据 Pack_GetScanInfo
        /// </summary>
        public class Pack_GetScanInfo
        {
            #region Internal Parameter
            //
            // Summary:
            //     33个采样值均值，一个值对应128个位置
            public int[] SampleAD;
            //
            // Summary:
            //     温度异常标志
            //     是否连接了PLC
            public bool TempState;
            //
            // Summary:
            //     数据可用标志
            //     采集到数据并且控制器连接
            public bool DataValid;
            //
            // Summary:
            //     扫描仪方向标志
            public Misc.DIRECTION Direction { get; internal set; }
            //
            // Summary:
            //     扫描仪方向标志
            public Misc.DIRECTION direction;
            #endregion
            //
            // Summary:
            //     板宽(mm) 要关闭
            public double Width;
            //
            // Summary:
            //     薄膜速度值
            public double FilmVelocity;
            //
            // Summary:
            //     薄膜位置
            public double FilmPosition;
            //
            // Summary:
            //     扫描仪速度值
            public double Velocity;
        }

        /// <summary>
        /// 控制器状态 Member Id
        /// 参数：包装数据 Pack_GetControllerState
        /// </summary>
        public class Pack_GetControllerState
        {
            //
            // Summary:
            //     运行状态
            public Common.CTRL_STATE ControllerState;
            //
            // Summary:
            //     自动扫描计数器
            public int AutoScanCounter;
        }

        public class Pack_GetIO
        {
            public ushort IStatus;
            public ushort OStatus;
        }

        public class Pack_GetSystem
        {
            /// <summary>
            /// 报告服务开启标志
            /// </summary>
            public bool FLYADIsConnect;
            /// <summary>
            /// 伺服器状态
            /// 是否锁屏了，保护中
            /// </summary>
            public bool SecuteLock;
            /// <summary>
            /// 累计工作时间(h)
            /// </summary>
            public int Hrs;
        }

        public class Pack_GetProfile
        {
            /// <summary>
            /// 型号名称
            /// </summary>
            public string ProductName;
            /// <summary>
            /// 目标值
            /// 是指实际能够调整到的目标值，修正后的
            /// </summary>
            public int Target;
            /// <summary>
            /// 报警值
            /// </summary>
            public int Alarm;
            /// <summary>
            /// 有效起始螺栓号
            /// </summary>
            public int DataBoltNoBegin;
            /// <summary>
            /// 有效结束螺栓号
            /// </summary>
            public int DataBoltNoEnd;
            /// <summary>
            /// 修正的起始螺栓号
            /// </summary>
            public int ScanBoltNoBegin;
            /// <summary>
            /// 修正的结束螺栓号
            /// </summary>
            public int ScanBoltNoEnd;
            /// <summary>
            /// 板厚补偿
            /// </summary>
            public double Comp;
            /// <summary>
            /// 偏离值设定
            /// </summary>
            public int Shift;
        }



        public class Pack_GetBoltmap
        {
            public int NBolts;
            public int FirstBoltNo;
        }
        #endregion

    }

    /// <summary>
    /// Holds only the push id 1 for the time grid; there are no call or set ids and no packs here.
    /// </summary>
    public class FIX_OBJ_INTERFACE
    {
        /// <summary>
        /// pos2, time
        /// </summary>
        public const ushort PUSH_TIMEGRID = 1;
    }

}
