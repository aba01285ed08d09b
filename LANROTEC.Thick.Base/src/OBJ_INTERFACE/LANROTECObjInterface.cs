/*
 * Defines the codes and payload packets that client and service exchange for the AD, gauge,
 * sampling, init, password, profile, reject, scan-correction and gauge-start objects. Each
 * interface class groups ushort codes by operation kind: get, set, push and call. Packets
 * implementing FObjBase.IPack turn themselves into a flat byte array with BitConverter, writing
 * fixed-width fields in declaration order and putting an Int32 count before each variable-length
 * array or string. Their TryParse reads the same layout back, checks lengths before reading, and
 * returns false on short or inconsistent input instead of throwing. Other packets only hold
 * fields, and the second namespace holds response and event-argument types. ToBytes and TryParse
 * of one class must change together whenever a field's order or width changes.
 */
using BriveNia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    #region LANROTEC AD interface
    /// <summary>
    /// GET_PARAMS, SET_PARAMS and PUSH_PARAMS all equal 0, and the CALL codes use 8 to 11, so the
    /// code value alone does not tell a get from a set or a push.
    /// </summary>
    public class FLYAD_OBJ_INTERFACE
    {
        /// <summary>
        /// 返回参数
        /// </summary>
        public const ushort GET_PARAMS = 0;

        /// <summary>
        /// 设置参数
        /// </summary>
        public const ushort SET_PARAMS = 0;

        /// <summary>
        /// 同时设置estoprate,estoptime,estopposlen
        /// </summary>
        public const ushort PUSH_PARAMS = 0;

        public const ushort CALL_GETACCESSINFO = 8;

        /// <summary>
        /// 打开/关闭(校正曲线/softadjust/手动调整)模式,供时域滤波/空间域滤波界面显示物料时的AD
        /// </summary>
        public const ushort CALL_SETACCESS = 9;

        public const ushort CALL_GETGRID = 10;

        public const ushort CALL_UPDATEPARAM = 11;

        /// <summary>
        /// Holds fields only and has no byte conversion here; ep stays null until it is assigned.
        /// </summary>
        public class Pack_Params
        {
            /// <summary>
            /// lanrotec_ad.ep参数信息字符串
            /// </summary>
            public string ep = null;

            /// <summary>
            /// 扫描点长度，由系统修改，界面无权修改
            /// </summary>
            public int poslen;

            public MOTORTYPE motortype;

            public ushort posofgrid;

            /// <summary>
            /// 编码器1/编码器2速比
            /// </summary>
            public ushort ratio01;

            /// <summary>
            /// 编码器2/编码器1速比
            /// </summary>
            public ushort ratio02;

            /// <summary>
            /// 采样偏移的光栅数
            /// </summary>
            public short posoffset;

            /// <summary>
            /// 点动速度,
            /// 传动个数
            /// </summary>
            public uint jogvelocity;

            /// <summary>
            /// 是否计算CRC值
            /// </summary>
            public bool hasCRC;

            /// <summary>
            /// 网格光栅的采样次数
            /// </summary>
            public int gridsmooth;

            /// <summary>
            /// 是否计算速度
            /// </summary>
            public bool IsCalSpeed;
        }
		/// <summary>
		/// Carries the request as raw bytes; nothing in this class checks them against the text
		/// layout described on data.
		/// </summary>
		public class Pack_SetAccessRequest
		{
			/// <summary>
			/// 如:打开校正曲线模式, "file:adjust" + data
			/// 		关闭校正曲线模式, "file:adjust"
			///      打开softadjust模式, "file:softadjust:" + data
			///		打开手动调整AD-位置的AD,"file:adadjust:" + data
			/// data = 17:23:123
			///		2 byte平均数,
			///		范围[0:SCAN_AD_COUNT]
			/// 		2 byte回退数,
			///		范围[0:SCAN_AD_COUNT]
			///		2 byte AD,
			///		范围[0:0xFFFF],在手动调整模式时有效,为SetAdjust时的AD
			/// </summary>
			public byte[] data;
		}

		/// <summary>
		/// Its only field is a direction.
		/// </summary>
		public class Pack_GetGridRequest
		{
			public Misc.DIRECTION direction;
		}
    }
    #endregion

    #region FLYGAGE interface
    /// <summary>
    /// Get and push codes pair 1 with state and 2 with data, matching Pack_State and Pack_Data
    /// below, while CALL_START and CALL_STOP reuse the values 1 and 2.
    /// </summary>
    public class GAGEINFO_OBJ_INTERFACE
    {
        public const ushort GET_STATE = 1;

        public const ushort GET_DATA = 2;


        public const ushort CALL_START = 1;

        public const ushort CALL_STOP = 2;


        public const ushort PUSH_STATE = 1;

        public const ushort PUSH_DATA = 2;

        /// <summary>
        /// Wire layout is 6 bytes: progress as an Int32, then one byte each for ing and dataOk.
        /// </summary>
        public class Pack_State : FObjBase.IPack
        {
            /// <summary>
            /// >0，表示做时间进度
            /// 0或-1，表示做长度进度
            /// -2，表示false Time Mode, 采集完成，强制加载剩余数据
            /// </summary>
            public int progress;

            /// <summary>
            /// 正在定厚探查
            /// </summary>
            public bool ing;

            /// <summary>
            /// 定厚探查数据可以提取
            /// </summary>
            public bool dataOk;

            /// <summary>
            /// BitConverter writes in the platform's byte order and a bool as a single byte; for
            /// example progress 5, ing true, dataOk false gives 05 00 00 00 01 00 on a
            /// little-endian machine.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> data = new List<byte>();

                data.AddRange(BitConverter.GetBytes(progress));
                data.AddRange(BitConverter.GetBytes(ing));
                data.AddRange(BitConverter.GetBytes(dataOk));

                return data.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 6 = 4 + 1 + 1; the check comes before any assignment, so a short input leaves
                // every field unchanged, and bytes past the sixth are ignored.
                if (value.Length < 6)
                    return false;

                int i = 0;
                this.progress = BitConverter.ToInt32(value, i);
                i += 4;
                // BitConverter.ToBoolean reads any nonzero byte as true.
                this.ing = BitConverter.ToBoolean(value, i);
                i += 1;
                this.dataOk = BitConverter.ToBoolean(value, i);
                i += 1;

                return true;
            }

        }

        /// <summary>
        /// 二进制打包结构
        /// </summary>
        public class Pack_Data : FObjBase.IPack
        {
            /// <summary>
            /// Wire layout, all Int32: posLen, posOfGrid, the forward count and values, then the
            /// backward count and values.
            /// </summary>
            public int posLen;
            public int posOfGrid;
            public int[] forwData;
            public int[] backwData;

            /// <summary>
            /// The output is 16 + 4 × (forward + backward) bytes; both arrays must be non-null
            /// because their Length is read.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> data = new List<byte>();

                data.AddRange(BitConverter.GetBytes(posLen));
                data.AddRange(BitConverter.GetBytes(posOfGrid));
                data.AddRange(BitConverter.GetBytes(forwData.Length));
                for (int i = 0; i < forwData.Length; ++i)
                {
                    data.AddRange(BitConverter.GetBytes(forwData[i]));
                }
                data.AddRange(BitConverter.GetBytes(backwData.Length));
                for (int i = 0; i < backwData.Length; ++i)
                {
                    data.AddRange(BitConverter.GetBytes(backwData[i]));
                }

                return data.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                #region 计算传入参数中总的字节长度
                // 16 bytes cover the four Int32 headers (posLen, posOfGrid and both counts), which
                // is the size of a packet whose two arrays are empty.
                int total_length = 4 * 4;
                #endregion

                //至少长度要满足偏移值和borderArr长度
                if (value.Length < total_length)
                    return false;

                int i = 0;

                this.posLen = BitConverter.ToInt32(value, i);
                i += 4;
                this.posOfGrid = BitConverter.ToInt32(value, i);
                i += 4;
                int count = BitConverter.ToInt32(value, i);
                i += 4;
                // Bounding count by the bytes left after all four headers rejects negative or
                // oversized counts before allocation and keeps count * 4 from overflowing; a
                // 32-byte input allows at most (32 - 16) / 4 = 4 forward values.
                if (count < 0 || count > (value.Length - total_length) / 4)
                    return false;
                // total_length now includes the forward values, so the backward bound is measured
                // against what is left after them.
                total_length += count * 4;//根据总长度包括总长度数据

                if (value.Length < total_length)
                    return false;

                // A zero count leaves forwData as an empty array, so ToBytes on the same
                // instance can read forwData.Length.
                this.forwData = new int[0];
                if (count > 0)
                {
                    this.forwData = new int[count];

                    for (int t = 0; t < count; ++t)
                    {
                        this.forwData[t] = BitConverter.ToInt32(value, i);
                        i += 4;
                    }
                }

                // The backward count sits at offset 12 + 4 × forward count; its 4 bytes are
                // already inside the initial 16.
                count = BitConverter.ToInt32(value, i);
                i += 4;
                // A false return here comes after posLen, posOfGrid and forwData have been
                // overwritten, so a failed parse can leave the instance partly updated.
                if (count < 0 || count > (value.Length - total_length) / 4)
                    return false;
                total_length += count * 4;//根据总长度包括总长度数据

                if (value.Length < total_length)
                    return false;

                // As with forwData, a zero count leaves backwData empty rather than null.
                this.backwData = new int[0];
                if (count > 0)
                {
                    this.backwData = new int[count];

                    for (int t = 0; t < count; ++t)
                    {
                        this.backwData[t] = BitConverter.ToInt32(value, i);
                        i += 4;
                    }
                }
                // Bytes beyond the last backward value are ignored.
                return true;
            }
        }
    }
    #endregion

    #region GetSample interface

    /// <summary>
    /// The MEMID and FUNCTION enum members take their values from the ushort constants, so PARAMS
    /// is 0, STATE is 1 and GET_TEMP_FILTERDATAS is 0; they can refer to constants declared after
    /// them because these are compile-time constants.
    /// </summary>
    public class GETSAMPLE_OBJ_INTERFACE
    {
        public enum MEMID : ushort { PARAMS = GET_PARAMS, STATE = GET_STATE }
        public enum FUNCTION : ushort { GET_TEMP_FILTERDATAS = CALL_GET_TEMPDATAS }
        public const ushort GET_PARAMS = 0;

        public const ushort GET_STATE = 1;

        public const ushort SET_PARAMS = 0;

        public const ushort PUSH_PARAMS = 0;

        public const ushort PUSH_STATE = 1;
        /// <summary>
        /// 获取温度数据调用
        /// </summary>
        public const ushort CALL_GET_TEMPDATAS = 0;


        /// <summary>
        /// Holds fields only; no byte conversion is defined for the sampling packets.
        /// </summary>
        public class Pack_Params_SampleCell
        {
            public bool enable;
            public bool justForCheck;
            public int orgad;
            public int position;
        }

        public class Pack_Params_SampleFeature
        {
            public bool enable;
            public int startpos;
            public int endpos;
        }

        /// <summary>
        /// 二进制打包结构
        /// </summary>
        public class Pack_Params
        {
            public bool enable;
            public uint velocity ;    //X走丝速度
            public int range ;      //X走丝范围
            public int window;
            public bool IsCheckByPercent;
            public double ErrPercent;
            public int ErrValue;

            /// <summary>
            /// samples and features are null until assigned.
            /// </summary>
            public IEnumerable<Pack_Params_SampleCell> samples;
            public int search ;  //对光，自校正（获取原始值）
            public IEnumerable<Pack_Params_SampleFeature> features;
        }

        public class Pack_State_SampleCell
        {
            public int ad;
            public int value;
        }

        public class Pack_State_SampleFeature
        {
            public double maxRelevancy;
            public int maxOffset;
            /// <summary>
            /// scanData is null until assigned.
            /// </summary>
            public int[] scanData;
        }

        /// <summary>
        /// 二进制打包结构
        /// </summary>
        public class Pack_State
        {

            public int posOfGrid ;
            public IEnumerable<Pack_State_SampleCell> samples ;
            public IEnumerable<Pack_State_SampleFeature> features ;
        }
    }
    #endregion
    #region T-Number as static const value
    /// <summary>
    /// One item, parameters, uses code 0 for get, set and push, and MEMID.PARAMS has the same
    /// value.
    /// </summary>
    public class INITPARAM_OBJ_INTERFACE
    {
        public enum MEMID : ushort { PARAMS = GET_PARAMS }
        public const ushort GET_PARAMS = 0;

        public const ushort SET_PARAMS = 0;

        public const ushort PUSH_PARAMS = 0;

        /// <summary>
        /// Holds fields only with no byte conversion here; dbPath is null until assigned.
        /// </summary>
        public class Pack_Params
        {
            public int poslength;

            public int auto_org_interval;

            public double encoder1_mmpp;

            /// <summary>
            /// true for TimeGridAdv, false for EncoderGrid
            /// </summary>
            public bool isTimeGridAdvEnabled;

            /// <summary>
            /// AD返回到FPGA的延迟光栅数
            /// </summary>
            public int adlag;	
            
            /// <summary>
            /// 采样点的偏移量
            /// </summary>
            public int posOfGrid;
            
            public double speed1scale;

            /// <summary>
            /// 空间域滤波的物料判断选择
            /// </summary>
            public FilmVSRC filmVSrc;		
            
            public int filmVThreshold;		

            /// <summary>
            /// 编码器2标定信息
            /// </summary>
            public double encoder2_mmpp;		//编码器2的物理值mm/p

            /// <summary>
            /// 编码器2采样滞后补偿
            /// </summary>
            public float encoder2_comp;

            public double mmOfR;
            public int inIdxOfRound;

            public DATAVALIDSRC data_valid_src;	//save具体,空文件参数时使用
            public bool autof1f3;			//save具体

            public int restartDelay;

            ///
            /// 参数定义在T19_ORG_LANROTEC_MOTOR里
            /// 必选项
            public uint vscan;
            public uint vjog;

            //从fly_motor.ep中读取，附加可选项
            public uint vaccuracy;
            public uint svelocity;
            public uint atime;
            public uint dtime;

            //定厚仪Stop二速度2016-02-04
            public uint hvelocity1;
            public uint hvelocity2;
            public bool hasProfileSample;

            public bool hasHold;
			
			/// <summary>
			/// 保留数据的最大时间，单位：月
			/// </summary>
			public int dBKeepMonth;

            /// <summary>
            /// 数据库所在路径
            /// </summary>
            public string dbPath;

        }

    }
    #endregion
    #region FLYPASSWORD interface
    /// <summary>
    /// Code 1 serves get, set and push of the password list, and MEMID.PW has that value.
    /// </summary>
    public class PASSWORD_OBJ_INTERFACE
    {
        public enum MEMID : ushort { PW = GET_PWLIST }
        public const ushort GET_PWLIST = 1;

        public const ushort SET_PWLIST = 1;

        public const ushort PUSH_PWLIST = 1;

        /// <summary>
        /// Both lists start as null.
        /// </summary>
        public class Pack_Params
        {
            // 密码列表
            public List<PasswordCell> PWs;

            // 用户授权列表
            public List<UiLvCell> UiLvs;
        }

    }
    #endregion
    #region LANROTECProfile interface

    /// <summary>
    /// MEMID.QUARE equals GET_PARAMS (0), and the FUNCTION members map GETLIST, DEL and GET to call
    /// codes 0, 1 and 2.
    /// </summary>
    public class PROFILE_OBJ_INTERFACE
    {
        public enum MEMID : ushort { QUARE = GET_PARAMS }
        public enum FUNCTION : ushort { GETLIST = CALL_GETLIST, DEL = CALL_DEL, GET = CALL_READ }
        public const ushort GET_PARAMS = 0;

        public const ushort SET_PARAMS = 0;

        public const ushort PUSH_PARAMS = 0;

        public const ushort CALL_GETLIST = 0;

        public const ushort CALL_DEL = 1;

        public const ushort CALL_READ = 2;


        /// <summary>
        /// Wire layout: an Int32 string count, then for each string an Int32 byte length followed
        /// by the bytes from Misc.Converter.StringToBytes.
        /// </summary>
        public class Pack_StringList : FObjBase.IPack
        {
            public List<string> list;

            /// <summary>
            /// list must be non-null because its count is read first.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> data = new List<byte>();

                data.AddRange(BitConverter.GetBytes(list.Count()));
                byte[] str_data;
                for (int i = 0; i < list.Count(); ++i)
                {
                    str_data = Misc.Converter.StringToBytes(list[i]);
                    // The prefix holds the converted byte count, not the character count, so the
                    // reader can step over each string exactly.
                    data.AddRange(BitConverter.GetBytes(str_data.Count()));
                    data.AddRange(str_data);
                }

                return data.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                #region 计算传入参数中总的字节长度
                // 4 bytes hold the string count.
                int total_length = 4;
                #endregion

                //至少长度要满足偏移值和borderArr长度
                if (value.Length < total_length)
                    return false;

                int i = 0;
                int count = BitConverter.ToInt32(value, i);
                i += 4;

                // Every string needs at least its own 4-byte length prefix, so count cannot exceed
                // the remaining bytes divided by 4; a 12-byte input allows at most 2 strings.
                if (count < 0 || count > (value.Length - total_length) / 4)
                    return false;

                // All length prefixes are reserved here at once; each string's bytes are added to
                // total_length as it is read.
                total_length += count * 4;//根据总长度包括总长度数据

                if (value.Length < total_length)
                    return false;

                // An existing list is reused and cleared, so after a false return it holds only
                // the strings read before the failure.
                if (this.list == null)
                    this.list = new List<string>();

                this.list.Clear();

                int strlength;
                string str;
                for (int t = 0; t < count; ++t)
                {
                    strlength = BitConverter.ToInt32(value, i);
                    i += 4;

                    // strlength is bounded by bytes not yet claimed, and those claimed bytes
                    // already include every later prefix, so a string cannot eat into them; with
                    // count 2 and a 15-byte input, total_length is 12, a first length of 3 fits
                    // exactly (3 ≤ 15 - 12) and the second must then be 0.
                    if (strlength < 0 || strlength > value.Length - total_length)
                        return false;

                    total_length += strlength;//根据总长度包括总长度数据

                    if (value.Length < total_length)
                        return false;

                    str = Misc.Converter.BytesToString(value, i, strlength);
                    i += strlength;

                    this.list.Add(str);
                }

                return true;
            }
        }

        /// <summary>
        /// Wire layout is an Int32 byte length followed by the string bytes; a null data is written
        /// as length 0 with no bytes after it.
        /// </summary>
        public class Pack_String
        {
            public string data;

            public byte[] ToBytes()
            {
                List<byte> bytedata = new List<byte>();
                if (this.data != null)
                {
                    byte[] str_data = Misc.Converter.StringToBytes(this.data);
                    bytedata.AddRange(BitConverter.GetBytes(str_data.Length));
                    bytedata.AddRange(str_data);
                }
                else
                    bytedata.AddRange(BitConverter.GetBytes(0));

                return bytedata.ToArray();
            }

            public bool TryParse(byte[] value, int index, int count)
            {
                //1. check whole length
                const int min_len = 4;
                if (value.Length < min_len)
                    return false;

                //判断字符串长度
                int i = 0;
                int strlength = BitConverter.ToInt32(value, i);
                i += 4;
                // The length must fit in the bytes after the 4-byte prefix.
                if (strlength > value.Length - min_len)
                    return false;
                int total_length = min_len + strlength;

                if (value.Length < total_length)
                    return false;

                // A length that is not above zero sets data to null, so a null data written by
                // ToBytes comes back as null.
                if (strlength > 0)
                {
                    this.data = Misc.Converter.BytesToString(value, i, strlength);
                    i += strlength;
                }
                else
                    this.data = null;

                return true;
            }

            /// <summary>
            /// Parses the whole array by passing offset 0 and its full length.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                return this.TryParse(value, 0, value.Length);
            }

        }


    }
    #endregion
    #region LANROTEC REJECT interface
    /// <summary>
    /// Get and push share codes 1 to 5 for params, position info, filter, reject and sigma data,
    /// while set exists only for params (1); the MEMID members equal the get codes.
    /// </summary>
    public class REJECT_OBJ_INTERFACE
    {
        public enum MEMID : ushort { PARAMS = GET_PARAMS, POSINFO = GET_POSINFO, FILTERDATAS = GET_FILTERDATAS, REJECTDATAS = GET_REJECTDATAS, SIGMADATAS = GET_SIGMADATAS }
        public const ushort GET_PARAMS = 1;

        public const ushort GET_POSINFO = 2;

        public const ushort GET_FILTERDATAS = 3;

        public const ushort GET_REJECTDATAS = 4;

        public const ushort GET_SIGMADATAS = 5;


        public const ushort SET_PARAMS = 1;

        public const ushort PUSH_PARAMS = 1;

        public const ushort PUSH_POSINFO = 2;

        public const ushort PUSH_FILTERDATAS = 3;

        public const ushort PUSH_REJECTDATAS = 4;

        public const ushort PUSH_SIGMADATAS = 5;



        /// <summary>
        /// Wire layout is 30 bytes: bool, double, bool, double, then three Int32 values.
        /// </summary>
        public class Pack_Params : FObjBase.IPack
        {
            public bool enable;
            /// <summary>
            /// 方法1，剔除大于目标值的激光测量值
            /// </summary>
            public double threshold_ratio;    //剔除阈值（%）
            public bool ispercent;
            /// <summary>
            /// 方法2，不剔除激光端面，剔除断面宽度大于正负psigma倍置信区间的激光测量值
            /// </summary>
            public double psigma;
            public int sigma;   //剔除窗口
            public int range1;  //剔除上限
            public int range2;  //剔除下限

            /// <summary>
            /// Each double is written as 8 bytes in the platform's byte order, and each bool as 1
            /// byte.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> data = new List<byte>();

                data.AddRange(BitConverter.GetBytes(enable));
                data.AddRange(BitConverter.GetBytes(threshold_ratio));
                data.AddRange(BitConverter.GetBytes(ispercent));

                data.AddRange(BitConverter.GetBytes(psigma));
                data.AddRange(BitConverter.GetBytes(sigma));
                data.AddRange(BitConverter.GetBytes(range1));
                data.AddRange(BitConverter.GetBytes(range2));

                return data.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                //至少长度要满足偏移值和borderArr长度
                if (value.Length < (1 + 8 + 1 + 8 + 4 + 4 + 4))
                    return false;

                int i = 0;
                this.enable = BitConverter.ToBoolean(value, i);
                i += 1;
                this.threshold_ratio = BitConverter.ToDouble(value, i);
                i += 8;
                this.ispercent = BitConverter.ToBoolean(value, i);
                i += 1;

                this.psigma = BitConverter.ToDouble(value, i);
                i += 8;
                this.sigma = BitConverter.ToInt32(value, i);
                i += 4;
                this.range1 = BitConverter.ToInt32(value, i);
                i += 4;
                this.range2 = BitConverter.ToInt32(value, i);
                i += 4;
                return true;
            }
        }

        /// <summary>
        /// Wire layout is 12 bytes: three Int32 values in field order.
        /// </summary>
        public class Pack_PosInfo : FObjBase.IPack
        {
            //影子部分,最新限位用
            public int posofgrid;   //目前光栅位置
            public int poslen;      //限位的长度（米）
            public int target;      //目标值
            public byte[] ToBytes()
            {
                List<byte> data = new List<byte>();

                data.AddRange(BitConverter.GetBytes(posofgrid));
                data.AddRange(BitConverter.GetBytes(poslen));
                data.AddRange(BitConverter.GetBytes(target));

                return data.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                //至少长度要满足偏移值和borderArr长度
                if (value.Length < 3 * 4)
                    return false;

                int i = 0;
                this.posofgrid = BitConverter.ToInt32(value, i);
                i += 4;
                this.poslen = BitConverter.ToInt32(value, i);
                i += 4;
                this.target = BitConverter.ToInt32(value, i);
                i += 4;

                return true;
            }
        }

        /// <summary>
        /// Wire layout is an Int32 count followed by that many Int32 values; data must be non-null
        /// for ToBytes.
        /// </summary>
        public class Pack_Data : FObjBase.IPack
        {
            public int[] data;

            public byte[] ToBytes()
            {
                List<byte> bytedata = new List<byte>();

                bytedata.AddRange(BitConverter.GetBytes(data.Length));
                for (int i = 0; i < data.Length; ++i)
                {
                    bytedata.AddRange(BitConverter.GetBytes(data[i]));
                }

                return bytedata.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                //1. check whole length
                const int min_len = 4;
                if (value.Length < min_len)
                    return false;

                //判断数组长度
                int i = 0;
                int count = BitConverter.ToInt32(value, i);
                i += 4;

                // This single bound guarantees every value fits, so no later length check is
                // needed; a 10-byte input allows at most (10 - 4) / 4 = 1 value, and a count of 0
                // yields an empty array rather than null.
                if (count < 0 || count > (value.Length - 4) / 4)
                    return false;

                //真正解释数据部分
                this.data = new int[count];
                for (int t = 0; t < count; ++t)
                {
                    this.data[t] = BitConverter.ToInt32(value, i);
                    i += 4;
                }

                return true;
            }
        }
    }
    #endregion
    #region LANROTEC SCANCORR interface
    /// <summary>
    /// Get and push use codes 1 to 9 with matching numbers, set exists only for codes 2 and 9, and
    /// the call codes 1 to 3 reuse the same numbers.
    /// </summary>
    public class SCANCORR_OBJ_INTERFACE
    {
        public const ushort GET_PROGRESS = 1;
        public const ushort GET_ENABLE = 2;
        public const ushort GET_START_PARAMS = 3;
        public const ushort GET_GROUP_PARAMS = 4;
        public const ushort GET_GROUP0_FORW = 5;
        public const ushort GET_GROUP0_BACKW = 6;
        public const ushort GET_GROUP1_FORW = 7;
        public const ushort GET_GROUP1_BACKW = 8;
        public const ushort GET_VALIDRANGE = 9;

        public const ushort SET_ENABLE = 2;
        public const ushort SET_VALIDRANGE = 9;

        public const ushort CALL_START = 1;
        public const ushort CALL_CLEAR = 2;
        public const ushort CALL_SMOOTH = 3;

        public const ushort PUSH_PROGRESS = 1;
        public const ushort PUSH_ENABLE = 2;
        public const ushort PUSH_START_PARAMS = 3;
        public const ushort PUSH_GROUP_PARAMS = 4;
        public const ushort PUSH_GROUP0_FORW = 5;
        public const ushort PUSH_GROUP0_BACKW = 6;
        public const ushort PUSH_GROUP1_FORW = 7;
        public const ushort PUSH_GROUP1_BACKW = 8;
        public const ushort PUSH_VALIDRANGE = 9;

        /// <summary>
        /// 使用二进制打包技术
        /// </summary>
        public class Pack_GetState
        {
            public int progress;
            public bool ing;
        }

        public class Pack_ValidRange
        {
            public int begin;
            public int end;
        }

        public class Pack_StartParams
        {
            public int scantimer;
            public int smoothfactor;

            public int posofgrid;
            public int poslen;
        }

        /// <summary>
        /// 使用二进制打包技术
        /// </summary>
        public class Pack_GroupParams
        {
            public int avgad0;
            public int avgad1;
        }

        /// <summary>
        /// 使用二进制打包技术
        /// </summary>
        public class Pack_CallStart
        {
            public int scantimer;
            public int smoothfactor;
            public int groupindex;
        }

        public class Pack_ClearRequest
        {
            public int groupindex;
        }
    }
    #endregion

	#region TDGAGE_OBJ_INTERFACE
	/// <summary>
	/// Defines two call codes, 2 and 3, and the packet for the second.
	/// </summary>
	public class TDGAGE_OBJ_INTERFACE
	{
		public const ushort CALL_StartP1 = 2;
		public const ushort CALL_StartP2 = 3;

		/// <summary>
		/// Wire layout is 8 bytes: order as an Int32, then targetpos as an Int32.
		/// </summary>
		public class Pack_CallStart2 : FObjBase.IPack
		{
			public STARTP2_MODE order;
			public int targetpos;

			public byte[] ToBytes()
			{
				List<byte> data = new List<byte>();

				// Casting order to int fixes its field at 4 bytes, which matches the ToInt32 read
				// in TryParse.
				data.AddRange(BitConverter.GetBytes((int)order));
				data.AddRange(BitConverter.GetBytes(this.targetpos));

				return data.ToArray();
			}

			public bool TryParse(byte[] value)
			{
				if (value.Length < 8)
					return false;

				int i = 0;
				// C# allows this cast for any int, so a value outside the declared STARTP2_MODE
				// members is stored as it is.
				this.order = (STARTP2_MODE)BitConverter.ToInt32(value, i);
				i += 4;
				this.targetpos = BitConverter.ToInt32(value, i);
				i += 4;

				return true;
			}
		}

	}
	#endregion
}

namespace LANROTEC.Thick.Base.IService
{
    /// <summary>
    /// 边界探查之取视图数据的回应
    /// </summary>
    public class BorderSearchGetViewReponse
    {
        public Misc.DIRECTION direction;
        public int posOfGrid;
        public int gridBegin;
        /// <summary>
        /// dat is null until the responder fills it.
        /// </summary>
        public int[] dat;
        public Misc.Range border;
    }

    /// <summary>
    /// 错误发生消息的参数
    /// </summary>
    public class ErrorArisenEventArgs : EventArgs
    {
        /// <summary>
        /// 错误编号：定义：对应FaultDesc.ep里的nCode, 0表示无参数
        /// </summary>
        public const byte ERRNO_Unkown = 0x00;

        /// <summary>
        /// 错误编号：定义：对应FaultDesc.ep里的nCode, 0表示无参数
        /// </summary>
        public byte Errno = ERRNO_Unkown;
    }

    public class FixEventArgs : EventArgs
    {
		/// <summary>
		/// Both arrays are null until assigned; ts defaults to TimeSpan.Zero and time to
		/// DateTime.MinValue.
		/// </summary>
		public int[] ADs;
        public double[] thicks;
        public TimeSpan ts;
        public DateTime time;
    }

    public class FilmPosAt01EventArgs : EventArgs
    {
        public double filmPos;
    }

	/// <summary>
	/// 用于空间域滤波面板显示的数据包
	/// </summary>
	public class TempFilterData
	{
		/// <summary>
		/// The constructor sets nothing, so a new instance has Time as DateTime.MinValue, Ad and
		/// FilterAd as 0, and IsReset as false.
		/// </summary>
		public TempFilterData()
		{
		}

		public DateTime Time { get; set; }
		public int Ad { get;set; }
		public int FilterAd { get; set; }
		public bool IsReset { get; set; }
	}

}
