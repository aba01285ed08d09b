/*
 * Array helpers for one-dimensional profiles: deviation from the mean as a percentage or offset,
 * element-wise difference and midpoint, repeating or block-averaging samples, kernel and
 * moving-average filters, circular shifts and the shift of best correlation, peak-to-peak range,
 * mirroring and scaling about a centre index, and splitting a profile into runs above or below its
 * mean. Int arrays mark missing samples with MyBase.NULL_VALUE and test them with ISVALIDATA,
 * while double arrays use NaN. Most index arithmetic wraps around the end, treating the profile as
 * circular, and no method writes to its input arrays.
 */
using Misc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.ZALBETO.Common
{
    public static class MyMath
    {
        /// <summary>
        /// 获取百分比(整数)
        /// </summary>
        public static int[] GetPercent(int[] data)
        {
            int avg = data.Avg();
            int[] result = new int[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                if (data[i].ISVALIDATA())
                {
                    // The arithmetic is integer and truncates toward zero: with avg 200, a sample
                    // of 230 gives 100 * 30 / 200 = 15. An avg of 0 makes this division throw
                    // DivideByZeroException.
                    result[i] = 100 * (data[i] - avg) / avg;
                }
                else
                {
                    result[i] = MyBase.NULL_VALUE;
                }
            }
            return result;
        }

        /// <summary>
        /// 获取百分比(获取NULL值 返回 NANs)
        /// </summary>
        public static double[] GetPercent(IEnumerable<double> datas)
        {
            double[] result = new double[datas.Count()];
            // datas is enumerated again by each Count, AverageNoNull and ElementAt call, so a
            // sequence that yields different values on re-enumeration gives mismatched results.
            double avg = datas.AverageNoNull();
            // With no usable average, every entry is NaN.
            if (double.IsNaN(avg))
            {
                for (int i = 0; i < datas.Count(); i++)
                {
                    result[i] = double.NaN;
                }
                return result;
            }
            for (int i = 0; i < datas.Count(); i++)
            {
                var data = datas.ElementAt(i);
                // NaN samples stay NaN, and the others get 100 * (x - avg) / avg; for example, avg
                // 4 and x 5 give 25. An avg of 0 yields infinities, or NaN for a sample of 0.
                if (double.IsNaN(data)) result[i] = double.NaN;
                else
                    result[i] = 100 * (data - avg) / avg;
            }
            return result;
        }
        /// <summary>
        /// 获取差值
        /// </summary>
        public static int[] GetDiff(int[] data1,int[] data2)
        {
            // The result length follows data1; data2 needs at least as many elements, or indexing
            // throws IndexOutOfRangeException. A position with an invalid sample in either array
            // becomes NULL_VALUE.
            int[] result = new int[data1.Count()];
            for (int i = 0; i < data1.Count(); i++)
            {
                if (data1[i].ISVALIDATA() && data2[i].ISVALIDATA())
                {
                    result[i] = (data1[i] - data2[i]);
                }
                else
                {
                    result[i] = MyBase.NULL_VALUE;
                }                
            }
            return result;
        }

        /// <summary>
        /// 获取差值
        /// </summary>
        public static double[] GetDiff(double[] data1, double[] data2)
        {
            // Same length rule as the int overload; a NaN in either input gives NaN at that
            // position.
            double[] result = new double[data1.Count()];
            for (int i = 0; i < data1.Count(); i++)
            {
                if (double.IsNaN(data1[i]) || double.IsNaN(data2[i])) result[i] = double.NaN;
                else result[i] = (data1[i] - data2[i]);
            }
            return result;
        }


        /// <summary>
        /// 获取平均
        /// </summary>
        public static int[] GetMid(int[] data1, int[] data2)
        {
            int[] result = new int[data1.Count()];
            for (int i = 0; i < data1.Count(); i++)
            {
                if (data1[i].ISVALIDATA() && data2[i].ISVALIDATA())
                {
                    // Same length rule as GetDiff. The integer division truncates toward zero, so
                    // 3 and 4 give 3, and -3 and -4 give -3.
                    result[i] = ((data1[i] + data2[i])/2);
                }
                else
                {
                    result[i] = MyBase.NULL_VALUE;
                }
            }
            return result;
        }
        /// <summary>
        /// 平均值基准为0
        /// </summary>
        public static int[] OffsetAvgBe0(int[] data)
        {
            int avg = data.Avg();
            int[] result = new int[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                if (data[i].ISVALIDATA())
                {
                    // Centres the profile on 0 by subtracting the mean; with avg 50, a sample of
                    // 53 becomes 3.
                    result[i] = (data[i] - avg);
                }
                else
                {
                    result[i] = MyBase.NULL_VALUE;
                }
            }
            return result;
        }
        /// <summary>
        /// 平均值基准为0(NANs为NULL值)
        /// </summary>
        public static double[] OffsetAvgBe0(double[] datas)
        {
            double[] result = new double[datas.Count()];
            double avg = datas.AverageNoNull();
            // Without an average, the first loop fills NaN, but the second loop still runs.
            // Subtracting the NaN average leaves every entry NaN anyway.
            if (double.IsNaN(avg))
            {
                for (int i = 0; i < datas.Count(); i++) result[i] = double.NaN;
            }
                
            for (int i = 0; i < datas.Count(); i++)
            {
                if (double.IsNaN(datas[i])) result[i] = double.NaN;
                else result[i] = (datas[i] - avg);
            }
            return result;
        }
 
        /// <summary>
        /// 数据放大
        /// </summary>
        public static int[] ZoomIn(int[] data,int z)
        {
            // A z of 1 returns a copy rather than the input, so the caller can change the result
            // without touching data.
            if (z == 1) return data.Clone() as int[];
            // Each sample is repeated z times in a row: [1, 2] with z 3 becomes [1, 1, 1, 2, 2,
            // 2]. A z of 0 gives an empty array.
            var result = new int[data.Count() * z];
            for (int i = 0; i < data.Count(); i++)
            {
                for (int j = 0; j < z; j++)
                    result[i * z + j] = data[i];
            }
            return result;
        }


        /// <summary>
        /// 数据放大
        /// </summary>
        public static double[] ZoomIn(double[] data, int z)
        {
            // Same repetition and copy rule as the int overload.
            if (z == 1) return data.Clone() as double[];
            var result = new double[data.Count() * z];
            for (int i = 0; i < data.Count(); i++)
            {
                for (int j = 0; j < z; j++)
                    result[i * z + j] = data[i];
            }
            return result;
        }

        /// <summary>
        /// 数据缩小
        /// </summary>
        public static int[] ZoomOut(int[] data, int z)
        {
            if (z == 1) return data.Clone() as int[];
            // The length is n / z rounded down, so trailing samples that do not fill a block are
            // dropped. With n 10 and z 3, the three outputs cover indices 0-2, 3-5 and 6-8, and
            // index 9 is lost. A z of 0 throws DivideByZeroException.
            var result = new int[data.Count() / z];
            for (int i = 0; i < result.Count(); i++)
            {
                // Each output is Misc.MyMath.Avg over block i, passed as its first index i * z and
                // its last index (i + 1) * z - 1.
                result[i] = Misc.MyMath.Avg(data, i * z, (i + 1) * z - 1);
            }
            return result;
        }

        /// <summary>
        /// 数据缩小
        /// </summary>
        public static double[] ZoomOut(double[] data, int z)
        {
            if (z == 1) return data.Clone() as double[];
            // Same blocks and length rule as the int overload.
            var result = new double[data.Count() / z];
            for (int i = 0; i < result.Count(); i++)
            {
                result[i] = Misc.MyMath.Avg(data, i * z, (i + 1) * z - 1);
            }
            return result;
        }

        /// <summary>
        /// 数据滤波
        /// </summary>
        public static int[] Filter(int[] data, int[] cell)
        {
            // A null or empty kernel leaves the data unfiltered and returns a copy.
            if (cell == null || cell.Count() == 0) return data.Clone() as int[];
            var result = new int[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                int sum = 0;
                int sum_ratio = 0;
                for (int j = 0; j < cell.Count(); j++)
                {
                    // The kernel is centred on i. With a kernel of length 3, j = 0..2 reads i - 1,
                    // i and i + 1, and at i = 0 the index -1 wraps to the last sample. The wrap is
                    // applied only once, so the kernel may reach at most one array length past
                    // either end.
                    int loc = i - cell.Count() / 2 + j;
                    if (loc < 0)
                    {
                        loc += data.Count();
                    }
                    else if (loc >= data.Count())
                    {
                        loc -= data.Count();
                    }

                    // Invalid samples are skipped, and their weight is left out of sum_ratio, so
                    // the remaining weights are renormalised instead of pulling the result toward
                    // 0.
                    if (data[loc].ISVALIDATA())
                    {
                        sum += data[loc] * cell[j];
                        sum_ratio += cell[j];
                    }
                }
                // If the weights of the valid samples do not sum above 0, the point becomes
                // NULL_VALUE. Otherwise the integer division truncates toward zero.
                if (sum_ratio > 0)
                {
                    result[i] = sum / sum_ratio;
                }
                else
                {
                    result[i] = MyBase.NULL_VALUE;
                }
            }
            return result;
        }

        /// <summary>
        /// 数据滤波
        /// </summary>
        public static double[] Filter(IEnumerable<double> data, IEnumerable<double> cell)
        {
            // Same kernel centring, single wrap and renormalisation as the int overload, with NaN
            // as the missing marker. A null or empty kernel returns the data as a new array.
            if (cell == null || cell.Count() == 0) return data.ToArray();
            var result = new double[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                double sum = 0;
                double sum_ratio = 0;
                for (int j = 0; j < cell.Count(); j++)
                {
                    int loc = i - cell.Count() / 2 + j;
                    if (loc < 0)
                    {
                        loc += data.Count();
                    }
                    else if (loc >= data.Count())
                    {
                        loc -= data.Count();
                    }

                    if (!double.IsNaN(data.ElementAt(loc)))
                    {
                        sum += data.ElementAt(loc) * cell.ElementAt(j);
                        sum_ratio += cell.ElementAt(j);
                    }
                }
                if (sum_ratio > 0)
                {
                    result[i] = sum / sum_ratio;
                }
                else
                {
                    result[i] = double.NaN;
                }
            }
            return result;
        }

        /// <summary>
        /// 数据滤波(移动平均滤波法)
        /// </summary>
        public static int[] Filter(int[] data, int cell_width)
        {
            // Unweighted moving average over a window of cell_width samples centred on i, wrapping
            // once at the ends. With width 3 on [10, 20, 30, 40], i = 0 reads indices 3, 0 and 1,
            // giving (40 + 10 + 20) / 3 = 23. A width of 0 or less reads nothing, so every point
            // becomes NULL_VALUE.
            var result = new int[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                int sum = 0;
                int sum_cnt = 0;
                for (int j = 0; j < cell_width; j++)
                {
                    int loc = i - cell_width / 2 + j;
                    if (loc < 0)
                    {
                        loc += data.Count();
                    }
                    else if (loc >= data.Count())
                    {
                        loc -= data.Count();
                    }
                    
                    // Invalid samples are left out of both the sum and the count, so the average
                    // covers only valid neighbours.
                    if (data[loc].ISVALIDATA())
                    {
                        sum += data[loc];
                        sum_cnt++;
                    }
                }

                if (sum_cnt > 0)
                {
                    result[i] = sum / sum_cnt;
                }
                else
                {
                    result[i] = MyBase.NULL_VALUE;
                }
            }
            return result;
        }

        /// <summary>
        /// 整体向前或向后平移，似得相关性最大
        /// </summary>
        public static void CalBestMove(int[] data1, int[] data2, double range_percent, out int data2_move, out double max_r)
        {
            if (data1.Length != data2.Length)
            {
                throw new Exception("CalBestMove() 参数错误 (data1.Length = " + data1.Length.ToString() + ")!=(data2.Length =" + data2.Length.ToString() + ")");
            }

            if (range_percent > 1.0 || range_percent < 0.0)
            {
                throw new Exception("CalBestMove() 参数错误 range_percent = " + range_percent.ToString() + " 异常");
            }
            // The search covers shifts from -range to +range, where range is range_percent of the
            // length, rounded up and at least 1. For example, 100 samples at 0.05 give range 5, so
            // 11 shifts are tried.
            int range = (int)Math.Ceiling(range_percent * data1.Length);
            if (range <= 0) range = 1;
            double R_max = 0;
            int data2_move_max = -1;
            for (int mv = -range; mv <= range; mv++)
            {
                // Only data2 is shifted, circularly by mv through Move, and each shifted copy is
                // compared with the unmoved data1 through Correl.
                var move_data2 = MyMath.Move(data2, mv);
                var r = data1.Correl(move_data2);
                // The first shift of the range is the first pick; every later one competes on its correlation.
                if (mv == -range)
                {
                    R_max = r;
                    data2_move_max = mv;
                }
                else
                {
                    // Strict > keeps the earliest shift among equal correlations, which is the
                    // most negative one.
                    if (r > R_max)
                    {
                        R_max = r;
                        data2_move_max = mv;
                    }
                }
            }
            max_r = R_max;
            data2_move = data2_move_max;
        }

        /// <summary>
        /// 整体向前或向后平移，似得相关性最大
        /// </summary>
        public static void CalBestMove(double[] data1, double[] data2, double range_percent, out int data2_move, out double max_r)
        {
            if (data1.Length != data2.Length)
            {
                throw new Exception("CalBestMove() 参数错误 (data1.Length = " + data1.Length.ToString() + ")!=(data2.Length =" + data2.Length.ToString() + ")");
            }

            if (range_percent > 1.0 || range_percent < 0.0)
            {
                throw new Exception("CalBestMove() 参数错误 range_percent = " + range_percent.ToString() + " 异常");
            }
            // Same search as the int overload: shifts of data2 from -range to +range, with the
            // first of the best correlations winning.
            int range = (int)Math.Ceiling(range_percent * data1.Length);
            if (range <= 0) range = 1;
            double R_max = 0;
            int data2_move_max = -1;
            for (int mv = -range; mv <= range; mv++)
            {
                var move_data2 = MyMath.Move(data2, mv);
                var r = data1.Correl(move_data2);
                if (mv == -range)
                {
                    R_max = r;
                    data2_move_max = mv;
                }
                else
                {
                    if (r > R_max)
                    {
                        R_max = r;
                        data2_move_max = mv;
                    }
                }
            }
            max_r = R_max;
            data2_move = data2_move_max;
        }

        /// <summary>
        /// 移动数据
        /// </summary>
        public static int[] Move(int[] data, int move)
        {
            // A zero move returns a copy, not the input.
            if (move == 0) return data.Clone() as int[];
            int count = data.Count();
            var result = new int[count];
            for (int i = 0; i < count; i++)
            {
                // result[i] takes data[i - move], so a positive move shifts content toward higher
                // indices: [a, b, c, d] moved by 1 becomes [d, a, b, c]. Only one wrap is applied,
                // so move must lie within -count..count, or indexing throws.
                int loc = i - move;
                if (loc >= count) loc -= count;
                else if (loc < 0) loc += count;
                result[i] = data[loc];
            }
            return result;
        }

        /// <summary>
        /// 移动数据
        /// </summary>
        public static T[] Move<T>(T[] data, int move)
        {
            // Generic form of the same circular shift. Clone copies the array but not the objects
            // its elements refer to.
            if (move == 0) return data.Clone() as T[];
            int count = data.Count();
            var result = new T[count];
            for (int i = 0; i < count; i++)
            {
                int loc = i - move;
                if (loc >= count) loc -= count;
                else if (loc < 0) loc += count;
                result[i] = data[loc];
            }
            return result;
        }

        /// <summary>
        /// 计算最大值与最小值的差
        /// </summary>
        public static int CalMaxMin(int[] data)
        {
            // When the maximum is not a valid value, the range reported is 0 rather than a
            // difference involving NULL_VALUE.
            int max = Misc.MyMath.Max(data);
            int min = Misc.MyMath.Min(data);
            if (max.ISVALIDATA()) return max - min;
            else return 0;
        }

        /// <summary>
        /// 计算最大值与最小值的差
        /// </summary>
        public static double CalMaxMin(double[] data)
        {
            // LINQ Max skips NaN unless every sample is NaN; Min skips it here too. An empty
            // array throws.
            var max = data.Max();
            // DefaultIfEmpty makes an all-NaN profile give a NaN minimum instead of throwing on an
            // empty sequence.
            var min = data.Where(d => !double.IsNaN(d)).DefaultIfEmpty(double.NaN).Min();
            // An all-NaN profile has a NaN max, so it reports a range of 0.
            if (!double.IsNaN(max))
            {
                return max - min;
            }
            else return 0;
        }

        /// <summary>
        /// 获取trVideo图
        /// </summary>
        public static int[] ReverseX(int[] data, int mid)
        {
            // Mirrors the profile about index mid: result[i] = data[2 * mid - i], so mid maps to
            // itself and its neighbours swap. With 8 samples and mid 2, i = 0 reads 4, and i = 5
            // reads -1, which wraps to 7. Only one wrap is applied, so mid must be a valid index.
            var result = new int[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                int loc = mid * 2 - i;
                if (loc >= data.Count()) loc -= data.Count();
                else if (loc < 0) loc += data.Count();
                result[i] = data[loc];
            }
            return result;
        }

        /// <summary>
        /// 获取trVideo图
        /// </summary>
        public static T[] ReverseX<T>(T[] data, int mid)
        {
            // Generic form of the same mirror about mid.
            var result = new T[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                int loc = mid * 2 - i;
                if (loc >= data.Count()) loc -= data.Count();
                else if (loc < 0) loc += data.Count();
                result[i] = data[loc];
            }
            return result;
        }

        /// <summary>
        /// X 方向缩放
        /// </summary>
        public static int[] ZoomX(int[] data, int mid, double z)
        {
            // A factor within 0.001 of 1 returns an unchanged copy.
            if (Math.Abs(z - 1.0) < 0.001)
            {
                return data.Clone() as int[];
            }
            var result = new int[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                // dX is the signed distance from mid, taken the shorter way round the circle. With
                // 10 samples and mid 1, i = 9 gives 8, which becomes -2.
                double dX = i - mid;
                if (Math.Abs(dX) > data.Count() / 2)
                {
                    if (dX > 0) dX -= data.Count();
                    else dX += data.Count();
                }
                // _of is the source offset from mid, so a z above 1 stretches the profile about
                // mid and a z below 1 shrinks it. Sources beyond half the length have no data and
                // become NULL_VALUE.
                double _of = dX * 1.0 / z;
                if (Math.Abs(_of) > data.Count() / 2) result[i] = MyBase.NULL_VALUE;
                else
                {
                    // Linear interpolation between the neighbouring samples at ceil(_of) and
                    // floor(_of), each weighted by closeness. With mid 5, an _of of 1.5 blends
                    // data[7] and data[6] half and half; an _of of 2.3 weights the ceil neighbour
                    // 0.3 and the floor neighbour 0.7.
                    int _begin = (int)Math.Ceiling(_of);
                    int _end = (int)Math.Floor(_of);
                    double _end_r = _of - _end;
                    double _begin_r = _begin - _of;

                    _begin += mid;
                    if (_begin >= data.Count()) _begin -= data.Count();
                    else if (_begin < 0) _begin += data.Count();

                    _end += mid;
                    if (_end >= data.Count()) _end -= data.Count();
                    else if (_end < 0) _end += data.Count();

                    // A whole-number _of gives equal indices whose weights would both be 0, so the
                    // sample is copied directly.
                    if (_begin == _end)
                    {
                        result[i] = data[_begin];
                    }
                    else
                    {
                        // If one neighbour is invalid, the other is copied; if both are, the floor
                        // neighbour's invalid value carries through. The cast truncates toward
                        // zero.
                        if (data[_begin].ISVALIDATA() && data[_end].ISVALIDATA())
                            result[i] = (int)(data[_begin] * _end_r + data[_end] * _begin_r);
                        else if (data[_begin].ISVALIDATA())
                            result[i] = data[_begin];
                        else
                            result[i] = data[_end];
                    }
                }

            }
            return result;
        }


        /// <summary>
        /// X 方向缩放
        /// </summary>
        public static double[] ZoomX(double[] data, int mid, double z)
        {
            // Same mapping as the int overload, with NaN as the missing marker but without the
            // shortcut for z near 1. A z of 1 still reproduces the input, because every _of is
            // then a whole number.
            var result = new double[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                double dX = i - mid;
                if (Math.Abs(dX) > data.Count() / 2)
                {
                    if (dX > 0) dX -= data.Count();
                    else dX += data.Count();
                }
                double _of = dX * 1.0 / z;
                if (Math.Abs(_of) > data.Count() / 2) result[i] = double.NaN;
                else
                {
                    int _begin = (int)Math.Ceiling(_of);
                    int _end = (int)Math.Floor(_of);
                    double _end_r = _of - _end;
                    double _begin_r = _begin - _of;

                    _begin += mid;
                    if (_begin >= data.Count()) _begin -= data.Count();
                    else if (_begin < 0) _begin += data.Count();

                    _end += mid;
                    if (_end >= data.Count()) _end -= data.Count();
                    else if (_end < 0) _end += data.Count();

                    if (_begin == _end)
                    {
                        result[i] = data[_begin];
                    }
                    else
                    {
                        // The result is NaN only when both neighbours are NaN; a single NaN
                        // neighbour is replaced by the other.
                        if (!double.IsNaN(data[_begin]) && !double.IsNaN(data[_end]))
                            result[i] = (data[_begin] * _end_r + data[_end] * _begin_r);
                        else if (!double.IsNaN(data[_begin]))
                            result[i] = data[_begin];
                        else if (!double.IsNaN(data[_end]))
                            result[i] = data[_end];
                        else
                            result[i] = double.NaN;
                    }
                }
                
            }
            return result;
        }

        /// <summary>
        /// 提取更有利用跌落值的范围
        /// </summary>
        public static double BreakUp(int[] data)
        {
            // Splits the profile into runs of consecutive samples strictly above or strictly below
            // the mean from Misc.MyMath.Avg. A sample equal to the mean ends the current run and
            // joins none.
            int avage = Misc.MyMath.Avg(data);
            // Each run is a key, mapped to true for a run above the mean and false for one below.
            Dictionary<Range, bool> rangelist = new Dictionary<Range, bool>();
            Range cur_range = new Range();
            bool IsUp = false;

            for (int i = 0; i < data.Count(); i ++)
            {
                int index = i;

                // A run counts as open while cur_range reports IsValid. Closing a run without
                // opening another resets cur_range to a new Range().
                if (cur_range.IsValid)//已开始统计
                {
                    if (data[index] == avage)
                    {
                        rangelist.Add(cur_range,IsUp);
                        cur_range = new Range();
                    }
                    else if (data[index] > avage)//高于平均值
                    {
                        if (IsUp)
                        {
                            cur_range.End = index;
                        }
                        else
                        {
                            rangelist.Add(cur_range, IsUp);
                            // Crossing the mean closes the current run and opens a new one at this
                            // index, with the opposite direction.
                            cur_range = new Range { Begin = index, End = index };
                            IsUp = true;
                        }
                    }
                    else //低于平均值
                    {
                        if (!IsUp)
                        {
                            cur_range.End = index;
                        }
                        else
                        {
                            rangelist.Add(cur_range, IsUp);
                            cur_range = new Range { Begin = index, End = index };
                            IsUp = false;
                        }
                    }
                }
                else //未开始统计
                {
                    if (data[index] == avage)
                    {

                    }
                    else if (data[index] > avage)//高于平均值
                    {
                        cur_range = new Range { Begin = index, End = index };
                        IsUp = true;
                    }
                    else //低于平均值
                    {
                        cur_range = new Range { Begin = index, End = index };
                        IsUp = false;
                    }
                }
            }
            // The run still open when the loop ends is the last run. A flat profile has no run.
            if (cur_range.IsValid)
                rangelist.Add(cur_range, IsUp);
            if (rangelist.Count() == 0)
                return 0;
            var first = rangelist.Keys.First();
            bool first_isup = rangelist[first];
            var last = rangelist.Keys.Last();
            bool last_isup = rangelist[last];
            // A run touching index 0 and a run touching the last index with the same direction
            // form one run across the wrap. For that case, the code adds the last run's Width to
            // the first run's End and removes the last run.
            if (first_isup == last_isup)
            {
                if (first.Begin == 0 && last.End == data.Count() - 1)
                {
                    first.End += last.Width;
                    rangelist.Remove(last);
                }
            }
            // The result is the widest run as a fraction of the length; for example, a widest run
            // of 25 in 100 samples gives 0.25.
            var width = rangelist.Keys.Max(r => r.Width);
            return width * 1.0 / data.Count();
        }

        /// <summary>
        /// 提取更有利用跌落值的范围
        /// </summary>
        public static Range[] Break(int[] data)
        {
            // Same run splitting as BreakUp, but the runs themselves are returned.
            int avage = Misc.MyMath.Avg(data);
            Dictionary<Range, bool> rangelist = new Dictionary<Range, bool>();
            Range cur_range = new Range();
            bool IsUp = false;

            for (int i = 0; i < data.Count(); i++)
            {
                int index = i;

                if (cur_range.IsValid)//已开始统计
                {
                    if (data[index] == avage)
                    {
                        rangelist.Add(cur_range, IsUp);
                        cur_range = new Range();
                    }
                    else if (data[index] > avage)//高于平均值
                    {
                        if (IsUp)
                        {
                            cur_range.End = index;
                        }
                        else
                        {
                            rangelist.Add(cur_range, IsUp);
                            cur_range = new Range { Begin = index, End = index };
                            IsUp = true;
                        }
                    }
                    else //低于平均值
                    {
                        if (!IsUp)
                        {
                            cur_range.End = index;
                        }
                        else
                        {
                            rangelist.Add(cur_range, IsUp);
                            cur_range = new Range { Begin = index, End = index };
                            IsUp = false;
                        }
                    }
                }
                else //未开始统计
                {
                    if (data[index] == avage)
                    {

                    }
                    else if (data[index] > avage)//高于平均值
                    {
                        cur_range = new Range { Begin = index, End = index };
                        IsUp = true;
                    }
                    else //低于平均值
                    {
                        cur_range = new Range { Begin = index, End = index };
                        IsUp = false;
                    }
                }
            }
            // The run still open when the loop ends is the last run. Returns null when there is
            // no run at all.
            if (cur_range.IsValid)
                rangelist.Add(cur_range, IsUp);
            if (rangelist.Count() == 0)
            {
                return null;
            }
            // With a single run, there is no separate first and last run to join.
            if (rangelist.Count() > 1) //最后一个范围和第一个范围是相同的
            {
                var first = rangelist.Keys.First();
                bool first_isup = rangelist[first];
                var last = rangelist.Keys.Last();
                bool last_isup = rangelist[last];
                if (first_isup == last_isup)
                {
                    if (first.Begin == 0 && last.End == data.Count() - 1)
                    {
                        // Here the join moves the first run's Begin below 0 instead of extending
                        // End. A last run of Width 3 gives Begin -3, so the merged run starts that
                        // many samples before index 0.
                        first.Begin = first.Begin - last.Width;
                        rangelist.Remove(last);
                    }
                }
            }
            // Only the keys are returned, so the above or below flag of each run is not part of
            // the result.
            return rangelist.Keys.ToArray();
        }
    }
}
