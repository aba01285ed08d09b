using FObjBase.Reflect;
using FObjBase;
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.IService
{
    /// <summary>
    /// Settings have both get and set and are sent by Apply; the read-only members are live state
    /// reported by the service.
    /// </summary>
    public interface IBlowingDetectService : INotifyPropertyChanged
    {
        /// <summary>
        /// 手动指定区域与角度
        /// </summary>
        double RAngle { get; set; }
        /// <summary>
        /// 默认指定几秒强制为人字夹
        /// </summary>
        TimeSpan DefaultRPeriod { get; set; }
        /// <summary>
        /// 喷到0道垫是否需要判定为开车门模式
        /// </summary>
        bool IsSign0Double { get; set; }
        /// <summary>
        /// 喷到1道垫是否需要判定为开车门模式
        /// </summary>
        bool IsSign1Double { get; set; }
        /// <summary>
        /// 信号类型
        /// </summary>
        BlowingSignType SignType { get; set; }
        /// <summary>
        /// 长信号触发限界信号所需要最长时间
        /// </summary>
        TimeSpan LimitSignTime { get; set; }
        /// <summary>
        /// 膜长度
        /// </summary>
        double FilmLength { get; set; }
        /// <summary>
        /// 综切机计数轮的周长
        /// </summary>
        double RollPerimeter { get; set; }
        /// <summary>
        /// 是否过滤钢卷信号
        /// </summary>
        bool IsSignFilter { get; set; }
        /// <summary>
        /// 是否为缺少垫子检测模式
        /// </summary>
        bool IsLackSignMode { get; set; }
        /// <summary>
        /// 是否支持3D坐标模式
        /// </summary>
        bool Is3D { get; set; }



        /// <summary>
        /// 综切机角度
        /// </summary>
        double Angle { get; }
        /// <summary>
        /// 当前切边机方向
        /// </summary>
        DIRECTION Direction { get; }
        /// <summary>
        /// 当前包记计数
        /// </summary>
        int RotationCnt { get; }
        /// <summary>
        /// 最后使用过的垫子号 1-6
        /// </summary>
        int LastLimitNo { get; }
        /// <summary>
        /// 自计算包记信号算起，过去的时间
        /// </summary>
        TimeSpan PastTime { get; }
        /// <summary>
        /// 膜传动速度的计算值
        /// </summary>
        double FilmVelocity { get; }

        /// <summary>
        /// 粗计算的当前包记距离人字夹还有多久时间
        /// </summary>
        TimeSpan RenZiJiaPeriod { get; }
        /// <summary>
        /// 信号里面的最早一个限界时间
        /// </summary>
        TimeSpan BufTotalTime { get; }
        /// <summary>
        /// 写当前配置
        /// </summary>
        void Apply();
        /// <summary>
        /// 采集压制包记的子垫
        /// </summary>
        [Call(typeof(GetSignListReponse))]
        void GetSignList(AsyncCBHandler asyncDelegate, object asyncContext);
        /// <summary>
        /// 采集压制包记的垫子列表
        /// </summary>
        /// <param name="begin">开始时间</param>
        [Call(typeof(GetRollListReponse))]
        void GetRollList(DateTime begin,AsyncCBHandler asyncDelegate, object asyncContext);
        /// <summary>
        /// 采集垫子列表
        /// </summary>
        [Call(typeof(GetLimitListReponse))]
        void GetLimitList(DateTime begin, AsyncCBHandler asyncDelegate, object asyncContext);
        /// <summary>
        /// 采集膜长度
        /// </summary>
        [Call(typeof(GetFilmLength3DReponse))]
        void GetFilmLength3D(AsyncCBHandler asyncDelegate, object asyncContext);
        /// <summary>
        /// 写膜长度
        /// </summary>
        void SetFilmLength3D(List<double> data);
    }
}
