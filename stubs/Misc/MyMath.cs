// Stand-in for the maker's utility library Misc: statistics that skip invalid samples
// (NULL_VALUE for int data, NaN for double data).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Misc
{
    public static class MyMath
    {
        public static int Avg(this int[] d)
        {
            return Avg(d, 0, d.Length - 1);
        }

        /// <summary>
        /// first 到 last (包括) 的有效数据平均值, 没有有效数据返回 NULL_VALUE
        /// </summary>
        public static int Avg(int[] d, int first, int last)
        {
            long sum = 0;
            int cnt = 0;
            for (int i = Math.Max(first, 0); i <= last && i < d.Length; i++)
            {
                if (d[i].ISVALIDATA())
                {
                    sum += d[i];
                    cnt++;
                }
            }
            if (cnt == 0)
                return MyBase.NULL_VALUE;
            return (int)(sum / cnt);
        }

        public static double Avg(double[] d, int first, int last)
        {
            return d.Skip(first).Take(last - first + 1).AverageNoNull();
        }

        public static int Max(int[] d)
        {
            var valid = d.Where(v => v.ISVALIDATA());
            return valid.Any() ? valid.Max() : MyBase.NULL_VALUE;
        }

        public static int Min(int[] d)
        {
            var valid = d.Where(v => v.ISVALIDATA());
            return valid.Any() ? valid.Min() : MyBase.NULL_VALUE;
        }

        /// <summary>
        /// first 到 last (包括) 的有效数据标准差, 没有有效数据返回 NULL_VALUE
        /// </summary>
        public static int Sigma(int[] d, int first, int last)
        {
            double sigma = d.Skip(first).Take(last - first + 1).Where(v => v.ISVALIDATA()).Select(v => (double)v).Sigma();
            return double.IsNaN(sigma) ? MyBase.NULL_VALUE : (int)sigma;
        }

        public static double Correl(this int[] a, int[] b)
        {
            return Correl(
                a.Select(v => v.ISVALIDATA() ? v : double.NaN).ToArray(),
                b.Select(v => v.ISVALIDATA() ? v : double.NaN).ToArray());
        }

        /// <summary>
        /// 相关系数, 只用两边都有效的数据对
        /// </summary>
        public static double Correl(this double[] a, double[] b)
        {
            Pairs(a, b, out double[] x, out double[] y);
            if (x.Length < 2)
                return double.NaN;
            double mx = x.Average(), my = y.Average();
            double sxy = 0, sxx = 0, syy = 0;
            for (int i = 0; i < x.Length; i++)
            {
                sxy += (x[i] - mx) * (y[i] - my);
                sxx += (x[i] - mx) * (x[i] - mx);
                syy += (y[i] - my) * (y[i] - my);
            }
            return sxy / Math.Sqrt(sxx * syy);
        }

        /// <summary>
        /// 最小二乘直线 y = slope * x + intercept, 同 Excel LINEST(y, x)
        /// </summary>
        public static void Linest(double[] y, double[] x, out double slope, out double intercept)
        {
            Pairs(x, y, out double[] xs, out double[] ys);
            double mx = xs.Average(), my = ys.Average();
            double sxy = 0, sxx = 0;
            for (int i = 0; i < xs.Length; i++)
            {
                sxy += (xs[i] - mx) * (ys[i] - my);
                sxx += (xs[i] - mx) * (xs[i] - mx);
            }
            slope = sxy / sxx;
            intercept = my - slope * mx;
        }

        /// <summary>
        /// result[map[k]] = src[k]
        /// </summary>
        public static double[] Map(this double[] src, Dictionary<int, int> map)
        {
            double[] result = (double[])src.Clone();
            foreach (var kv in map)
                result[kv.Value] = src[kv.Key];
            return result;
        }

        static void Pairs(double[] a, double[] b, out double[] x, out double[] y)
        {
            var idx = System.Linq.Enumerable.Range(0, Math.Min(a.Length, b.Length)).Where(i => !double.IsNaN(a[i]) && !double.IsNaN(b[i]));
            x = idx.Select(i => a[i]).ToArray();
            y = idx.Select(i => b[i]).ToArray();
        }
    }

    public static class Enumerable
    {
        /// <summary>
        /// 非 NaN 数据的平均值, 没有返回 NaN
        /// </summary>
        public static double AverageNoNull(this IEnumerable<double> data)
        {
            var valid = data.Where(v => !double.IsNaN(v));
            return valid.Any() ? valid.Average() : double.NaN;
        }

        /// <summary>
        /// 非 NaN 数据的标准差(样本), 少于2个返回 NaN
        /// </summary>
        public static double Sigma(this IEnumerable<double> data)
        {
            var valid = data.Where(v => !double.IsNaN(v)).ToArray();
            if (valid.Length < 2)
                return double.NaN;
            double avg = valid.Average();
            return Math.Sqrt(valid.Sum(v => (v - avg) * (v - avg)) / (valid.Length - 1));
        }
    }
}
