// Stand-in for the AD/motion board (BriveNia.LanrotecAD7) and its network link, a device this machine
// lacks. Connect() connects to nothing: every reading is computed from the settings in lanrotecad7.json
// (gauge folder) and the clock. A frame turns 360 degrees, or swings between two end stops, at a set
// period; the end-stop and roll-pulse inputs (active low) follow the frame and the film; the probe's
// AD samples come from an array of AD values around the circle, for the film that passed the frame
// FilmLength metres ago. The licence area grants nothing: Surplus stays 0 and SetAccess is refused.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using FObjBase;
using Misc;
using Newtonsoft.Json;

namespace BriveNia
{
    /// <summary>
    /// 模拟板卡的参数, 保存在 lanrotecad7.json
    /// </summary>
    public class LanrotecAD7Param
    {
        public string LocalEP = "127.0.0.1:20006";
        /// <summary>
        /// true: 旋转 360°; false: 在两个限位之间摆动
        /// </summary>
        public bool IsRotate360 = true;
        /// <summary>
        /// 转一圈, 或者摆一次的时间
        /// </summary>
        public double FramePeriodSec = 60;
        public double SwingAngle = 337;
        /// <summary>
        /// 限位信号的宽度
        /// </summary>
        public double LimitWidthDeg = 4;
        /// <summary>
        /// 膜速度 m/min
        /// </summary>
        public double FilmSpeed = 20;
        /// <summary>
        /// 人字架到探头的膜长 m
        /// </summary>
        public double FilmLength = 25;
        /// <summary>
        /// 辊周长 mm, 每圈一个辊信号
        /// </summary>
        public double RollPerimeter = 314;
        /// <summary>
        /// 编码器2 每 mm 脉冲
        /// </summary>
        public double Pos2PerMm = 1;
        public double SampleMs = 20;
        public int ADMax = 65535;
        /// <summary>
        /// 膜一圈的 AD 值, 从 0° 开始均分; 0° 是旋转的限位0, 或者摆动的中间
        /// </summary>
        public int[] ADs = System.Linq.Enumerable.Range(0, 360).Select(i => 30000 + (int)(3000 * Math.Sin(i * Math.PI / 180))).ToArray();
        public int Limit0Bit = 9;
        public int Limit1Bit = 10;
        public int RollBit = 11;
    }

    public class LanrotecAD7 : ILanrotecADClientAdv
    {
        public const string ParamPath = "lanrotecad7.json";
        public LanrotecAD7Param Param { get; private set; } = new LanrotecAD7Param();
        TimeGridAdvHelper gridHelper = new TimeGridAdvHelper();
        DateTime startTime;
        DateTime lastTime;
        DateTime nextSample;
        int pos2Offset;

        #region ILanrotecAD
        public IPEndPoint LocalEP { get; set; }
        public DateTime Now { get { return DateTime.Now; } }
        public int Version { get; } = 7;
        public int Position { get; private set; }
        public int Speed { get; private set; }
        public int AD { get; private set; }
        public int ADMax { get; private set; }
        public ushort IStatus { get; private set; } = 0xFFFF;
        public ushort OStatus { get; private set; } = 0xFFFF;
        public MOTORTYPE MotorType { get; set; } = MOTORTYPE.SERVO;
        public ushort PosOfGrid { get; set; } = 10;
        public ushort Ratio01 { get; set; } = 4;
        public ushort Ratio02 { get; set; } = 1;
        public short PosOffset { get; set; }
        public uint JogVelocity { get; set; } = 1000;
        public uint Velocity { get; set; } = 5000;
        public uint SVelocity { get; set; } = 500;
        public uint ATime { get; set; } = 200;
        public uint DTime { get; set; } = 200;
        public uint HVelocity1 { get; set; } = 2000;
        public uint HVelocity2 { get; set; } = 500;
        public AREA_STATUS AreaStatus { get; private set; } = AREA_STATUS.NOTVALID;
        public AREA_ERR AreaRet { get; private set; }
        public byte[] Code { get; private set; } = new byte[6];
        public int Surplus { get; private set; }
        public byte[] Access { get; private set; } = new byte[8];
        public DRIVE_MAN_ORDER DriveOrder { get; private set; } = DRIVE_MAN_ORDER.IDLE;
        public DRIVE_MAN_STATUS DriveStatus { get; private set; } = DRIVE_MAN_STATUS.STOP;
        public int Marker { get; private set; }
        public int Pos1LCShift { get; set; }
        public int Position2 { get; set; }
        public int Speed2 { get; private set; }
        public float Pos2Comp { get; set; } = 1;

        public event TimeGridEventHandler TimeGridEvent;
        public event MiniGridEventHandler MiniGridEvent;
        public event MiniGridEventHandler GridEvent;
        public event IStatusChangedEventHandler IStatusChangedEvent;
        public event PropertyChangedEventHandler PropertyChanged;

        public void SetOutput(ushort mask, ushort enable)
        {
            OStatus = (ushort)((OStatus & ~mask) | (enable & mask));
        }
        public void UpdateParam() { }
        public void SetSysParam(ushort posOfGrid, MOTORTYPE motortype, ushort ratio01, ushort ratio02)
        {
            PosOfGrid = posOfGrid;
            MotorType = motortype;
            Ratio01 = ratio01;
            Ratio02 = ratio02;
        }
        public void SetPosParam(uint velocity, uint sv, uint atime, uint dtime, uint hspeed1, uint hspeed2)
        {
            Velocity = velocity;
            SVelocity = sv;
            ATime = atime;
            DTime = dtime;
            HVelocity1 = hspeed1;
            HVelocity2 = hspeed2;
        }
        public void SetVelocity(uint velocity) { Velocity = velocity; }

        /// <summary>
        /// 授权码只能由板卡验证; 模拟板卡拒绝
        /// </summary>
        public void SetAccess(byte[] access)
        {
            Access = access;
            AreaRet = AREA_ERR.ERR_ACCESS;
        }
        public void InitArea() { }

        public void Runto(int to) { Move(DRIVE_MAN_ORDER.RUNTO, to); }
        public void Origin() { Move(DRIVE_MAN_ORDER.ORIGIN, 0); }
        public void Stop() { DriveOrder = DRIVE_MAN_ORDER.STOP; }
        public void Backward() { Move(DRIVE_MAN_ORDER.BACKWORD, 0); }
        public void Forward() { Move(DRIVE_MAN_ORDER.FORWORD, PosLen); }
        void Move(DRIVE_MAN_ORDER order, int to)
        {
            DriveOrder = order;
            Position = to;
            gridHelper.AddPos(to, DateTime.Now);
            DriveStatus = DRIVE_MAN_STATUS.STOP;
        }

        public void SetPos2Offset(int offset) { pos2Offset += offset; }
        public void SetPos2At01(int pos2, bool immediately) { LastPos2At01 = pos2; }

        public void SyncBegin(int pos2) { IsSync = true; }
        public void SyncBegin() { IsSync = true; }
        public void SyncEnd() { IsSync = false; }
        public void SyncClear() { SyncOrders.Clear(); }
        public void SyncPos2Clear() { }
        public void SyncRunAtLC(int pos2_begin, int pos2_end, int pos1lc, bool hasDataGrid, int marker) { }
        public void SyncOrigin(int marker) { }
        public void SyncRunTo(int pos1, uint velocity, bool hasDataGrid, int marker) { }
        public void SyncRunToLC(int pos1lc, uint velocity, bool hasDataGrid, int marker) { }
        public void SyncWait(int ms, int marker) { }
        #endregion

        #region ILanrotecADClient
        public bool IsConnected { get; private set; }
        public int ConnectCnt { get; private set; }
        public bool HasCRC { get; set; }
        public int LastPos2At01 { get; private set; }
        public bool IsSync { get; private set; }
        public ObservableCollection<SyncOrder> SyncOrders { get; } = new ObservableCollection<SyncOrder>();

        /// <summary>
        /// 开始模拟: 时间从现在算起
        /// </summary>
        public void Connect()
        {
            if (IsConnected)
                return;
            startTime = lastTime = nextSample = DateTime.Now;
            gridHelper.AddPos(Position, startTime);
            IsConnected = true;
            ConnectCnt++;
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.ADD, OnPoll, TimeSpan.FromMilliseconds(50));
        }
        public void Connect(IPEndPoint ep)
        {
            LocalEP = ep;
            Connect();
        }
        public void ReConnect() { Connect(); }
        #endregion

        #region ILanrotecADClientAdv
        public bool IsCalSpeed { get; set; }
        public CorrectADsHandler CorrectADs { get; set; }
        public int GridSmooth { get; set; }
        public double Speed1Scale { get; } = 1;
        public int PosLen { get; set; } = 8000;
        public bool IsFinish { get { return DriveStatus != DRIVE_MAN_STATUS.RUNNING; } }
        public int ADLag { get; set; }
        public event TimeGridAdvEventHandler TimeGridAdvEvent;

        public void RuntoMin() { Runto(0); }
        public void RuntoMax() { Runto(PosLen); }
        public void SetOutputBit(int index, bool is1)
        {
            ushort bit = (ushort)MyBase.BIT(index);
            SetOutput(bit, is1 ? bit : (ushort)0);
        }
        public void GetGrid(DIRECTION direction, int grid_start, int grid_len, out int[] dat)
        {
            var units = gridHelper.GetTimeGridAdv(DateTime.Now, direction, grid_start, grid_len, PosOfGrid);
            dat = gridHelper.ToGrid(units, PosOfGrid, grid_start + grid_len, ADLag).Skip(grid_start).ToArray();
        }
        public void GetGrid(DIRECTION direction, out int[] dat)
        {
            GetGrid(direction, 0, PosLen / PosOfGrid, out dat);
        }
        public void ToGrid(IEnumerable<GridAdvUnit> gridAdvUnits, out int[] dat, int adLag)
        {
            dat = gridHelper.ToGrid(gridAdvUnits.ToList(), PosOfGrid, PosLen / PosOfGrid, adLag);
        }
        public void GridIStatusEventAdd(int istatus_no, GridIStatusEventHander func) { gridHelper.GridIStatusEventAdd(istatus_no, func); }
        public void GridIStatusEventDel(int istatus_no, GridIStatusEventHander func) { gridHelper.GridIStatusEventDel(istatus_no, func); }
        #endregion

        /// <summary>
        /// 读取参数, 没有文件时保存默认值
        /// </summary>
        public void Load()
        {
            if (File.Exists(ParamPath))
                Param = JsonConvert.DeserializeObject<LanrotecAD7Param>(File.ReadAllText(ParamPath));
            else
                File.WriteAllText(ParamPath, JsonConvert.SerializeObject(Param, Formatting.Indented));
            LocalEP = Misc.StringConverter.ToIPEndPoint(Param.LocalEP);
            ADMax = Param.ADMax;
        }

        #region 模拟
        /// <summary>
        /// 机架角度 0~360
        /// </summary>
        public double FrameAngle(DateTime t)
        {
            double phase = (t - startTime).TotalSeconds / Param.FramePeriodSec;
            if (Param.IsRotate360)
                return 360 * (phase - Math.Floor(phase));
            phase -= 2 * Math.Floor(phase / 2);
            return phase < 1 ? phase * Param.SwingAngle : (2 - phase) * Param.SwingAngle;
        }

        double FilmMm(DateTime t)
        {
            return (t - startTime).TotalMinutes * Param.FilmSpeed * 1000;
        }

        /// <summary>
        /// 探头处的膜, 在 FilmLength 之前经过人字架; 它的角度决定 AD
        /// </summary>
        int ADAt(DateTime t)
        {
            double delay = Param.FilmSpeed > 0 ? Param.FilmLength / Param.FilmSpeed : 0;
            double angle = FrameAngle(t - TimeSpan.FromMinutes(delay));
            //摆动的中间是 0°
            if (!Param.IsRotate360)
                angle = (angle - Param.SwingAngle / 2 + 360) % 360;
            int n = Param.ADs.Length;
            return Param.ADs[Math.Min(n - 1, (int)(angle / 360 * n))];
        }

        ushort IStatusAt(DateTime t)
        {
            ushort status = 0xFFFF;
            double angle = FrameAngle(t);
            double end = Param.IsRotate360 ? 360 : Param.SwingAngle;
            if (angle < Param.LimitWidthDeg)
                status &= (ushort)~MyBase.BIT(Param.Limit0Bit - 1);
            if (!Param.IsRotate360 && angle > end - Param.LimitWidthDeg)
                status &= (ushort)~MyBase.BIT(Param.Limit1Bit - 1);
            if (FilmMm(t) % Param.RollPerimeter < Param.RollPerimeter / 4)
                status &= (ushort)~MyBase.BIT(Param.RollBit - 1);
            return status;
        }

        int Position2At(DateTime t)
        {
            return (int)(FilmMm(t) * Param.Pos2PerMm) + pos2Offset;
        }

        void OnPoll()
        {
            DateTime now = DateTime.Now;
            //输入状态, 每 1ms 检查一次
            for (DateTime t = lastTime.AddMilliseconds(1); t <= now; t = t.AddMilliseconds(1))
            {
                ushort status = IStatusAt(t);
                if (status != IStatus)
                {
                    ushort changed = (ushort)(status ^ IStatus);
                    IStatus = status;
                    Position2 = Position2At(t);
                    gridHelper.AddIStatus(status, Position, t);
                    IStatusChangedEvent?.Invoke(this, new IStatusChangedEventArgs() { Time = t, IChanged = changed, IStatus = status, Position = Position, Position2 = Position2 });
                }
            }
            Speed2 = (int)(Position2At(now) - Position2At(lastTime));
            Position2 = Position2At(now);
            lastTime = now;

            //AD 采样
            TimeSpan ts = TimeSpan.FromMilliseconds(Param.SampleMs);
            DateTime first = nextSample;
            List<int> ads = new List<int>();
            for (; nextSample <= now; nextSample += ts)
                ads.Add(ADAt(nextSample));
            if (ads.Count == 0)
                return;
            AD = ads.Last();
            gridHelper.AddAD(ads.ToArray(), first, Param.SampleMs);
            TimeGridEvent?.Invoke(this, new TimeGridEventArgs(first, ts, ads.ToArray()));
        }
        #endregion
    }
}
