/*
 * Groups the settings for rotor signal and limit detection in the blowing process into one object.
 * These include rotor angle and period, sign sensor type and doubling flags, film length and
 * velocity, limit angle and direction, and several time windows. Each is a plain read/write
 * auto-property that callers set directly, and no setter validates or adjusts its value.
 */
using FObjBase;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Blowing.IService;
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// Internal to this assembly. It implements INotifyPropertyChanged, but every property is an
    /// auto-property, so changing a value here does not raise PropertyChanged.
    /// </summary>
    class BlowingDetectUt : INotifyPropertyChanged
    {
        #region property
        public Double RAngle { get; set; } //转子角度
        public TimeSpan DefaultRPeriod { get; set; } // 默认转子周期
        public TimeSpan AccDecTime { get; set; } // 速度转换时间，起始默认周期  结束默认周期
        public Boolean IsSign0Double { get; set; }  // 倍频的标信号的做半信号处理
        public Boolean IsSign1Double { get; set; }  // 倍频的标信号的做半信号处理
        public BlowingSignType SignType { get; set; } //传感器 类型
        public TimeSpan LimitSignTime { get; set; } //两个标信号之间的周期  不可能小于这个值

        public Double FilmLength { get; set; } //1单位吹膜3C长度（CM）
        public double RollPerimeter { get; set; } //胀圈周长（CM） 200到263之间
        public Boolean IsSignFilter { get; set; } //启用信号干扰过滤功能
        public Boolean IsLackSignMode { get; set; } //  度两级限位存在丢失信号的情况下默认视频过去限位周期
        public bool Is3D { get; set; } //是否3D
        public Double Angle { get; set; }   //限位角度
        public DIRECTION Direction { get; set; } //限位方向
        public Int32 RotationCnt { get; set; } // 转子齿数
        public int LastLimitNo { get; set; } //前一个限位编号
        public TimeSpan PastTime { get; set; } // 规定时间捡出总时间码
        public Double FilmVelocity { get; set; } // CM每分钟
        public TimeSpan RenZiJiaPeriod { get; set; } // 周期最大偏差绝对值
        public TimeSpan SwapCoolTime { get; set; } //  双频交接时特殊处理时间
        /// <summary>
        /// The setter does not compare this with any other value, so keeping it larger than the
        /// discharge time difference, as its comment requires, is left to whoever sets it.
        /// </summary>
        public TimeSpan BufTotalTime { get; set; } //  缓冲空间获取总时常 一定要大于出炉时间差
        #endregion property

        #region public function
        public void Apply()
        {
        }
        public void GetSignList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
        }

        public void GetRollList(DateTime begin, AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            
        }
        public void GetLimitList(DateTime begin, AsyncCBHandler AsyncDelegate, object AsyncState)
        {

        }

        public void GetFilmLength3D(AsyncCBHandler AsyncDelegate, object AsyncState)
        {

        }
        public void SetFilmLength3D(List<double> data)
        {
           
        }
        #endregion public function

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
