/*
 * Builds a self-contained sample record of film thickness and heating data for a LiveCharts view,
 * with no external input. The constructor generates a sine-shaped thickness profile plus two
 * integer temperature-like series from a shared Random, fills the header fields, and then reduces
 * each series to deviations from its own average. Those deviations go into the ChartValues
 * collections. The mappers plot them at x positions 1 to 100, scaling thickness by Kp. Property
 * notifications come from the PropertyChanged weaver, which routes them through OnPropertyChanged.
 */
using GalaSoft.MvvmLight.Command;
using LiveCharts;
using LiveCharts.Configurations;
using Misc;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LANROTEC.ZALBETO.UI.Client
{
    public class UcThickHeatVmUt : System.ComponentModel.INotifyPropertyChanged
    {

        public string Title { get; set; }

        public long Id { get; set; }

        public long LastId { get; set; }

        /// <summary>
        /// 0 表示为当前卷;-1 表示第一卷, -2为倒数第二卷 以此类推 (虚拟)
        /// </summary>
        public long Number { get; set; }

        /// <summary>
        /// 自动生成
        /// </summary>
        public bool IsVaild { get; set; }

        /// <summary>
        /// 只视为自动生成时序列是否稳定
        /// </summary>
        public bool IsStable { get; set; }

        /// <summary>
        /// 自动生成EndTime - RPeriod
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// 卷结束时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 自动生成如果FlowCounter-> 逆时针
        /// </summary>
        public bool IsBackw { get; set; }

        /// <summary>
        /// 该卷生产开始螺栓开度
        /// </summary>
        public int OrgBoltNo { get; set; }

        /// <summary>
        /// 膜长
        /// </summary>
        public double FilmLength { get; set; }

        /// <summary>
        /// 卷周期
        /// </summary>
        public TimeSpan RPeriod { get; set; }

        public DateTime HTime { get; set; }

        public double Average { get; set; }

        public ChartValues<double> ThickPercents { get; } = new ChartValues<double>();
        /// <summary>
        /// 纵向厚度偏差(%)
        /// </summary>
        public double Sigma2Percent { get; set; }

        public ChartValues<int> Heats { get; } = new ChartValues<int>();
        /// <summary>
        /// SV相对于平均设定偏差
        /// </summary>
        public double HSvAvg { get; set; }
        /// <summary>
        /// 吹膜设定数据
        /// </summary>
        public ChartValues<int> PVs { get; } = new ChartValues<int>();
        /// <summary>
        /// PV相对于平均实际值偏差
        /// </summary>
        public double HPvAvg { get; set; }

        /// <summary>
        /// MaxHeat is an int, so this is integer division before widening: the default 100 gives a
        /// symmetric axis of -50 to 50.
        /// </summary>
        public double YMax { get { return MaxHeat / 2; } }
        public double YMin { get { return -MaxHeat / 2; } }

        /// <summary>
        /// Kp is used inside the thickness mapper, so a change to Kp is also announced as a change
        /// to MapperThickPercents, which makes the chart re-plot.
        /// </summary>
        [AlsoNotifyFor(nameof(MapperThickPercents))]
        public double Kp { get; private set; } = 3;
        public int MaxHeat { get; set; } = 100;


        public Func<double, string> YFormatter { get; private set; }
        public int XMax { get; private set; }

        public object MapperHeats { get; private set; }
        public object MapperThickPercents { get; private set; }
        public RelayCommand PreCmd { get; }
        public RelayCommand NextCmd { get; }

        public UcThickHeatVmUt()
        {

            // Appends the degree sign and right-aligns to six characters, e.g. 50 gives "50℃"
            // padded with three leading spaces.
            YFormatter = y =>
            {
                string t = y.ToString() + "℃";
                return String.Format("{0,6}", t);
            };
            // X is the one-based column position, so 100 columns plot at 1 to 100 and XMax of 101
            // leaves the last point off the edge.
            MapperHeats = Mappers.Xy<int>().X((value, index) => index + 1).Y((value, index) => value);
            // Y passes through ThickPercentFormatter, so the stored percentages are plotted
            // multiplied by the current Kp.
            MapperThickPercents = Mappers.Xy<double>().X((value, index) => index + 1).Y(ThickPercentFormatter);


            // 厚度百分比(150,Kp=3)
            double mean = 150;
            //将偏差率限定在某个范围内
            double pErrorRate = mean * 0.02;
            int colCount = 100;
            double[] thickArr = new double[colCount];
            Random rand = new System.Random();
            for (int col = 0; col < colCount; col++)
            {
                // The half sine peaks mid-width: at col 0 the value is about 144, and at col 50 it
                // is 9 + 150 - 6 = 153, with up to ±0.5 of noise.
                thickArr[col] = Math.Sin(col * Math.PI / colCount) * 3 * pErrorRate + mean + (rand.NextDouble() - 0.5) * 1 - 6;
            }

            //牵引
            int[] tractionArr = new double[colCount].Select((v, i) =>
                (int)(
                Math.Sin(i * Math.PI / colCount) * 20 + 100
                + (rand.NextDouble() - 0.5) * 5)
                 ).ToArray();


            //内风圈温度实际值
            int[] intTemps = new double[colCount].Select((v, i) =>
            {
                return (int)(tractionArr[i] + (rand.NextDouble() - 0.5) * 2);
            }).ToArray();


            // 数据参数------------------------------

            XMax = colCount + 1;

            //数据参数

            Title = "记录1";

            // The header values below are fixed sample values and do not come from the generated
            // series.
            Number = -1;
            Id = 12313122;
            LastId = 321211;
            Time = DateTime.Now;
            EndTime = Time - TimeSpan.FromMinutes(6.5);
            IsBackw = false;
            RPeriod = TimeSpan.FromMinutes(6.5);
            OrgBoltNo = 20;
            FilmLength = 25.4;

            // 计算



            // 1 厚度
            //avg
            Average = thickArr.AverageNoNull();
            // Two times Sigma from Misc, divided by Average, left as a ratio with no factor of
            // 100.
            Sigma2Percent = thickArr.Sigma() / Average * 2;
            //反算值
            var cal_thicks = new double[thickArr.Count()];
            // Each output slot maps to the same column, so cal_thicks stays aligned with thickArr
            // for the mapper's index.
            for (int index = 0; index < thickArr.Count(); index++)
            {
                double thick = thickArr[index];
                double c = 0;
                if (!Double.IsNaN(thick))
                {
                    // Relative deviation in percent; the chart mapper applies Kp. With 153 against an
                    // average of 150 this gives 2. A NaN reading stays 0 and sits on the baseline.
                    c = (thick - Average) / Average * 100;
                }

                cal_thicks[index] = c;
            }

            //推送表
            ThickPercents.Clear();
            ThickPercents.AddRange(cal_thicks);

            // 吹膜外风环温度实际值、设定偏差 ---------------
            // 测量SV 偏差
            HSvAvg = tractionArr.Average();
            // 测量PV 偏差
            HPvAvg = intTemps.Average();

            // 稳定状态... 先设置成true

            //计算值
            IsStable = true;

            HTime = Time - TimeSpan.FromMinutes(20);
            // SV 载入图形 以0为基准
            var cal_HSvArr = new int[tractionArr.Count()];
            for (int index = 0; index < tractionArr.Count(); index++)
            {
                // The cast truncates toward zero: 120 - 110.3 gives 9, while 100 - 110.3 gives
                // -10, so the bars are centred on the mean.
                cal_HSvArr[index] = (int)(tractionArr[index] - HSvAvg);
            }
            //加载记录
            Heats.Clear();
            Heats.AddRange(cal_HSvArr);



            // PV 载入图形 以平均为基准
            cal_HSvArr = new int[intTemps.Count()];
            // intTemps is built from tractionArr index by index, so both have colCount entries and
            // the shared bound stays in range.
            for (int index = 0; index < tractionArr.Count(); index++)
            {
                cal_HSvArr[index] = (int)(intTemps[index] - HPvAvg);
            }
            //加载记录
            PVs.Clear();
            PVs.AddRange(cal_HSvArr);

            // Set last, once every series and summary value above has been filled.
            IsVaild = true;
        }

        private double ThickPercentFormatter(double value)
        {

            // With the default Kp of 3, a stored deviation of 2 percent plots at 6.
            return value * Kp;

        }

        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
