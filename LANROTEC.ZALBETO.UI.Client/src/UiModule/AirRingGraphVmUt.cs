/*
 * Builds a chart view model and fills it with generated sample data. The constructor sets up
 * LiveCharts mappers that place each value at x = index + 1. It then generates a 100-point
 * thickness-deviation profile and 20-point heat series, computes their averages, and loads
 * everything into the ChartValues collections that views bind to. The Y range, step and offset
 * bounds are computed on each read from HSvAvg and MaxHeat, so they follow the averages the
 * constructor stored. The thickness mapper reads Kp through ValueToPreHeat each time a point is
 * mapped.
 */
using LANROTEC.ZALBETO.Common;
using MyMath = LANROTEC.ZALBETO.Common.MyMath;
using LANROTEC.Thick.Blowing;
using LiveCharts;
using LiveCharts.Configurations;
using Misc;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LANROTEC.ZALBETO.UI.Client.UiModule
{
    public class AirRingGraphVmUt : INotifyPropertyChanged
    {

        public AirRingGraphVmUt()
        {
            // Y labels show the value with a ℃ suffix right-aligned to six characters, e.g. 95
            // becomes "95℃" padded to "   95℃", so tick labels line up.
            YFormatter = y =>
            {
                string v = string.Format("{0}℃", y);
                return string.Format("{0,6}", v);//右对齐，宽度6
            };

            // Each value is plotted at x = index + 1, so the first of 20 points sits at x = 1 and
            // the last at x = 20.
            MapperPreHeats = Mappers.Xy<int>()
                .X((value, index) => index+1)
                .Y((value, index) => value);

            // Thickness percentages are drawn scaled by Kp through ValueToPreHeat, so with Kp = 3
            // a deviation of 2% is plotted at 6.
            MapperThickPercents = Mappers.Xy<double>()
                .X((value, index) => index + 1)
                .Y(ValueToPreHeat);

            Mapper = Mappers.Xy<int>()
                .X((value, index) => index + 1);

            #region 测试数据

            double speed = 150;//当前速度m/min

            // With speed 150 this is 3, so the sine hump below rises up to 3 * 3 = 9 above a base
            // of 144, plus noise within ±0.5.
            double preHeatMax = speed * 0.02;
            int count = 100;
            int count1 = 20;

            double[] temp21 = new double[count];
            Random rand = new Random();
            for (int i = 0; i < count; i++)
            {
                temp21[i] = (Math.Sin(i * Math.PI / count) * 3 * preHeatMax + speed - 6) + (rand.NextDouble() - 0.5) * 1;
            }

            double temp2avg = temp21.AverageNoNull();

            int kp = 3;
            double[] temp1 = new double[count];
            for (int i = 0; i < count; i++)
            {
                // Converts each sample into its percent deviation from the mean, e.g. a sample 1%
                // above the average becomes 1.
                temp1[i] = 100 * (temp21[i] - temp2avg) / temp2avg;
            }

            // The factor is count / count1 = 5; the loop below reads the first count1 = 20 entries
            // of the result, so it must hold at least that many.
            double[] piande = MyMath.ZoomOut(temp1, count / count1);
            int[] temp3 = new int[count1];

            for (int i = 0; i < count1; i++)
            {
                // A hump from 100 up to about 120 with noise within ±2.5, truncated to int.
                temp3[i] = (int)(Math.Sin(i * Math.PI / count1) * 20 + 100 + (rand.NextDouble() - 0.5) * 5);

            }
            int[] temp4 = new int[count1];
            for (int i = 0; i < count1; i++)
            {
                // temp4 follows temp3 within ±1 before truncation.
                temp4[i] = (int)(temp3[i] + (rand.NextDouble() - 0.5) * 2);
            }


            int[] temp5 = new int[count1];
            for (int i = 0; i < count1; i++)
            {
                // Scales the reduced deviation by kp = 3 and truncates toward zero, e.g. 1.7 gives
                // 5.
                temp5[i] = (int)(piande[i] * kp);
            }

            int TemperatureModelsDiff = 20;
            int[] temp6 = new int[count1];

            for (int i = 0; i < count1; i++)
            {
                // Each value is the base temp3 plus the fixed difference 20 plus the scaled
                // offset, e.g. 110 + 20 + 5 = 135.
                temp6[i] = temp5[i] + TemperatureModelsDiff + temp3[i];

            }
            #region 均值
            HSvAvg = temp3.Average();
            HPvAvg = temp4.Average();
            PreHeatsAvg = temp6.Average(); 
            #endregion

            Kp = kp;
            MaxHeat = 100;

            // ThickPercents receives all 100 fine-grained points while the other four series
            // receive 20 each.
            ThickPercents.AddRange(temp1);
            PreHeats.AddRange(temp6);
            Heats.AddRange(temp3);
            HeatOffsets.AddRange(temp5);
            Currs.AddRange(temp4);

            // With count1 = 20 and count = 100 this gives XMin = 0.4 and XMax = 20.6, leaving a
            // 0.6 margin around the points at x = 1..20.
            XMin = 0.5 - 0.5 * count1 / count;
            XMax = count1 + 0.5 + 0.5 * count1 / count;

            // Sets the long-press indicator to 120 of its default maximum 360, so IsRunning is
            // true and IsOK is false.
            LPress.Progress = 120;

            #endregion
        }

        /// <summary>
        /// 厚度百分比到加热值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private double ValueToPreHeat(double value)
        {
            // Kp is read on every call, so the plotted thickness scale follows the current Kp
            // value.
            double v = value * Kp;

            return v;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region 绑定属性

        public ChartValues<double> ThickPercents { get; } = new ChartValues<double>();
        public ChartValues<int> PreHeats { get; } = new ChartValues<int>();
        public ChartValues<int> Heats { get; } = new ChartValues<int>();
        public ChartValues<int> HeatOffsets { get; } = new ChartValues<int>();
        public ChartValues<int> Currs { get; } = new ChartValues<int>();
        public Func<double, string> YFormatter { get; private set; }
        public double XMax { get; private set; }
        public double XMin { get; private set; }


        /// <summary>
        /// 温度的显示范围
        /// </summary>
        public double YMax => (int)(HSvAvg + MaxHeat / 2);

        /// <summary>
        /// MaxHeat / 2 is integer division and the sum is truncated to int; with HSvAvg 110.4 and
        /// MaxHeat 100 the range is 60 to 160.
        /// </summary>
        public double YMin => (int)(HSvAvg - MaxHeat / 2);
        public double YStep
        {
            get
            {
                // MaxHeat 100 gives 10, MaxHeat 250 gives 25, and anything below 100 still gives
                // 10 because of the floor.
                int s = MaxHeat / 10;
                if (s < 10) s = 10;
                return s;
            }
        }

        /// <summary>
        /// The offsets span ±MaxHeat / 2 using integer division, so MaxHeat 101 gives ±50.
        /// </summary>
        public double YMaxOffset => MaxHeat / 2;

        public double YMinOffset => -MaxHeat / 2;

        public object MapperPreHeats { get; private set; }
        /// <summary>
        /// 壁厚偏差百分比图
        /// </summary>
        public object MapperThickPercents { get; private set; }

        public object Mapper { get; private set; }


        public double Kp { get; private set; } = 3;
        public int MaxHeat { get; set; } = 100;

        public int SelectBoltNo { get; set; } = 40;
        public int SelectBoltNoWidth { get; set; } = 3;

        public double HSvAvg { get; set; }
        public double HPvAvg { get; set; }
        public double PreHeatsAvg { get; set; }



        /// <summary>
        /// 文字 長按
        /// </summary>
        public LongPress LPress { get; } = new LongPress();
        #endregion
    }

}
