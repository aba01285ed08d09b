/*
 * Builds the data for a heat analysis chart page and fills it with generated test profiles in the
 * constructor. A thickness profile is turned into percent deviations from its average. A heat
 * profile is shifted so that it averages zero. The heat profile is also passed through
 * MyMath.Filter with the HeatEffectCurve weights, and the result goes into HeatDiffEffects. The
 * chart mappers place each point at X = index + 1. The thickness series is multiplied by Kp only
 * when it is plotted, so the stored percentages stay unscaled.
 */
using LANROTEC.ZALBETO.Common;
using MyMath = LANROTEC.ZALBETO.Common.MyMath;
using LANROTEC.Thick.Blowing.IService;
using GalaSoft.MvvmLight.Command;
using LiveCharts;
using LiveCharts.Configurations;
using Misc;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;

namespace LANROTEC.ZALBETO.UI.Client
{
    /// <summary>
    /// 单位thickPercent表示过剩带宽的热量的百分比
    /// </summary>
    public class PgHeatAnalyseVmUt : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region Property
        /// <summary>
        /// 每个过剩带宽的大小与其平均值的比，且乘以100.
        /// </summary>
        public ChartValues<Double> ThickPercentDiffs { get; } = new ChartValues<double>();
        /// <summary>
        /// 每个过剩带宽的大小与均值的差，此时，没有经过热效中间层的影响
        /// </summary>
        public ChartValues<Double> HeatDiffs { get; } = new ChartValues<double>();
        /// <summary>
        /// 每个过剩带宽的大小与均值的差，此时，已经过热效中间层的影响
        /// </summary>
        public ChartValues<Double> HeatDiffEffects { get; } = new ChartValues<double>();
        /// <summary>
        /// Pads the value plus "%" on the left to six characters, so 5 becomes "    5%".
        /// </summary>
        public Func<double, string> YFormatter { get; private set; }
        /// <summary>
        /// This is one more than the point count because X values start at 1, so 100 points sit at
        /// X 1 to 100 inside an axis ending at 101.
        /// </summary>
        public int XMax { get; private set; }
        /// <summary>
        /// 注意：这是热量的计算公式: 实际厚差 = 均匀厚度*(1+被测热量)*（1+过剩带宽）-均匀厚度
        /// 如果以平均热量为0作推导：
        /// 实际厚差 = 均匀厚度 * (1 + 过剩带宽) - 均匀厚度
        /// 热量 = [(实际厚差 + 均匀厚度)/(1 + 过剩带宽) - 均匀厚度 ]/均匀厚度
        /// </summary>
        public double YMax { get => MaxHeat / 2; }
        /// <summary>
        /// 注意：这是热量的计算公式: 实际厚差 = 均匀厚度*(1+被测热量)*（1+过剩带宽）-均匀厚度
        /// </summary>
        public double YMin { get => -MaxHeat / 2; }

        /// <summary>
        /// Typed as object for binding; plots each value unchanged at X = index + 1.
        /// </summary>
        public object MapperHeats { get; private set; }
        /// <summary>
        /// Same X rule as MapperHeats, but Y goes through GetThickPercent, so the plotted height
        /// depends on the current Kp.
        /// </summary>
        public object MapperThickPercents { get; private set; }
        /// <summary>
        /// 注意：这是热量的计算公式: 实际厚差 = 均匀厚度*(1+被测热量)*（1+过剩带宽）-均匀厚度
        /// </summary>
        [AlsoNotifyFor(nameof(MapperThickPercents))]
        public double Kp { get; set; } = 3;//默认值3.
        /// <summary>
        /// YMax and YMin are half of this with opposite signs, so the default 100 gives a Y range
        /// of -50 to 50.
        /// </summary>
        public int MaxHeat { get; set; } = 100;
        public int OrgBoltNo { get; set; } = 1;
        public bool IsReversed { get; set; } = false;
        public double CurrMaxMin { get; set; } = -1;
        public double CurrHeatThickR { get; set; } = -1;
        public double CurrKp { get; set; } = -1;
        public bool IsError { get; set; } = false;
        public int[] HeatEffectCurve { get; set; }
        /// <summary>
        /// 正常情况下，热量差，应该带对应到同一个水口。但因为固有布置问题，有些水口之间无法通过热量差计算出来。
        /// 需要让用户指定：前后两次的水口是否一致。这个变量就是这个目的。
        /// </summary>
        public ObservableCollection<BoltMapCell> BoltMap { get; } = new ObservableCollection<BoltMapCell>();
        /// <summary>
        /// 固有布置问题，无法通过热量差计算出来的时候，是否使用了已经指定的水口Map，用于刷新一次清零。
        /// </summary>
        public bool IsUsedMap { get; set; } = false;
        #endregion Property
        #region Command
        public RelayCommand KpCollapseCmd { get; }
        public RelayCommand KpExpandCmd { get; }
        public RelayCommand LeftCmd { get; }
        public RelayCommand RightCmd { get; }
        public RelayCommand AutoCmd { get; }
        public RelayCommand ApplyCmd { get; }
        public RelayCommand TestMapCmd { get; }
        public RelayCommand DelMapCmd { get; }
        #endregion Command

        public PgHeatAnalyseVmUt()
        {
            YFormatter = y => string.Format("{0,6}", y + "%");
            MapperHeats = Mappers.Xy<double>().X((value, index) => index + 1).Y((value, index) => value);
            MapperThickPercents = Mappers.Xy<double>().X((value, index) => index + 1).Y(GetThickPercent);

            #region 测试数据
            // Test thickness is centred near 150. It has a sine arch of height 3 * tb, which is 9
            // since tb is 3, plus noise in ±0.5 and an offset of -6.
            var organization = 150;
            var tb = organization * 0.02;
            var OrgLen = 100;
            var testsrc = new double[OrgLen];
            var rand = new Random();
            for (int i = 0; i < OrgLen; i++)
            {
                //加入随机数
                testsrc[i] = Math.Sin(i * Math.PI / OrgLen) * 3 * tb + organization + (rand.NextDouble() - 0.5) * 1 - 6;
            }
            // Kp is read by the chart mapper when the chart draws.
            Kp = 3;

            var heats = new double[OrgLen];
            for (int i = 0; i < OrgLen; i++)
            {
                // Test heat is a sine arch of height 20 on a base of 30, with noise in ±2.5.
                heats[i] = Math.Sin(i * Math.PI / OrgLen) * 20 + 30 + (rand.NextDouble() - 0.5) * 5;
            }
            // Subtracting the mean centres the heats on zero, so they fall inside the symmetric
            // YMin to YMax range.
            var avg = heats.Average();
            for (int i = 0; i < OrgLen; i++)
            {
                heats[i] -= avg;
            }
            XMax = OrgLen + 1;
            OrgBoltNo = 20;
            #endregion 测试数据

            // The thickness average is taken once and reused for every point's percentage.
            var average = testsrc.AverageNoNull();
            var newTestSrc = new double[testsrc.Count()];
            for (var i = 0; i < testsrc.Count(); i++)
            {
                var thickI = testsrc[i];
                var thickPercent = 0d;
                if (!double.IsNaN(thickI))
                {
                    // NaN thickness plots as 0. For example, thickness 153 with average 150 gives
                    // 3 / 150 * 100 = 2, which the mapper scales by Kp 3 to 6.
                    thickPercent = (thickI - average) / average * 100;
                }
                newTestSrc[i] = thickPercent;
            }
            // Clearing before AddRange replaces the series instead of appending to points already
            // there.
            ThickPercentDiffs.Clear();
            ThickPercentDiffs.AddRange(newTestSrc);

            HeatDiffs.Clear();
            HeatDiffs.AddRange(heats);

            // Sample pairs of OldNo and NewNo for the BoltMap list.
            BoltMap.Add(new BoltMapCell { OldNo = 20, NewNo = 20 });
            BoltMap.Add(new BoltMapCell { OldNo = 30, NewNo = 40 });
            BoltMap.Add(new BoltMapCell { OldNo = 60, NewNo = 60 });

            // Five integer weights; they are converted to double before filtering.
            HeatEffectCurve = new int[]{ 3,4,6,4,3};//考虑到会受到前后2个水口的影响
            var ret = MyMath.Filter(heats, HeatEffectCurve.Select(d => (double)d));
            HeatDiffEffects.AddRange(ret);
        }

        /// <summary>
        /// Kp is read on every call, so changing Kp rescales the plotted thickness without
        /// rebuilding ThickPercentDiffs; with Kp 2, a stored 2 plots as 4.
        /// </summary>
        double GetThickPercent(double value )
        {
            return value * Kp;
        }
    }
}
