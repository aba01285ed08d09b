/*
 * Refines the film edges found in one scan pass and folds them into the shared border. FindFilm
 * turns the Valid range into grid indices and lets the base threshold search find rough edges. It
 * rejects results narrower than a minimum width, then calls FindFilm_Mean to move each edge using
 * a threshold taken from mean levels. The refined edges are converted back to positions and stored
 * in the slot of borders for that scan direction. Border, Width and Mid are then recomputed from
 * the slots that are valid, so forward and backward passes combine.
 */
using LANROTEC.Thick.Base.IService;
using Misc;
using System;
using System.Linq;

namespace LANROTEC.Thick.Base.Server
{
    /// <summary>
    /// 穿透厚测
    /// </summary>
    public class BorderSearchPlastic : BorderSearch
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public BorderSearchPlastic()
            : base()
        {
        }

        public BorderSearchPlastic(string param_path)
            : base(param_path)
        {
        }

        /// <summary>
        /// Moves both edges in place, using a threshold halfway between the film's inner mean and
        /// the mean of the data outside the edges. Example: sensor_grid 6, n2_grid 3 and edges 20
        /// and 80 give an inner range of 29 to 71 and a test window of 18 to 82.
        /// </summary>
        private void FindFilm_Mean(int[] dat, int sensor_grid, int n2_grid, ref int borderbegin_grid, ref int borderend_grid)
        {
            Range range_real = new Range();//实际膜的范围
            range_real.Begin = borderbegin_grid + sensor_grid + n2_grid;
            range_real.End = borderend_grid - (sensor_grid + n2_grid);

            int midRealMean = MyMath.Avg(dat, range_real.Begin, range_real.End);//实际膜的均值

            Range range_test_front = new Range();//需要调整的边界测试范围
            // The test window reaches sensor_grid / 3 grids past each rough edge and is clamped to
            // the array, so the edge scans below stay inside dat.
            range_test_front.Begin = borderbegin_grid - (sensor_grid / 3);
            range_test_front.End = borderend_grid + (sensor_grid / 3);
            if (range_test_front.Begin < 0) range_test_front.Begin = 0;
            if (range_test_front.End > dat.Length - 1) range_test_front.End = dat.Length - 1;
            int testMeanFront = MyMath.Avg(dat, 0, range_test_front.Begin);//实际膜边界的均值
            int testMeanBack = MyMath.Avg(dat, range_test_front.End, dat.Length - 1);//实际膜边界的均值
            int threshold = 0;
            if (MyBase.ISVALIDATA(testMeanFront) && MyBase.ISVALIDATA(testMeanBack))
            {
                // Example: film mean 1000 and outside means 2000 and 2200 give (1000 + 2100) / 2 =
                // 1550. When neither outside mean is valid, TempAD stands in for the outside
                // level.
                threshold = (midRealMean + (testMeanFront + testMeanBack) / 2) / 2;
            }
            else if (MyBase.ISVALIDATA(testMeanFront))
            {
                threshold = (midRealMean + testMeanFront) / 2;
            }
            else if (MyBase.ISVALIDATA(testMeanBack))
            {
                threshold = (midRealMean + testMeanBack) / 2;
            }
            else
            {
                threshold = (TempAD + midRealMean) / 2;
            }

            // Walks from the inner start out to the window start. Each valid sample below
            // threshold overwrites the edge, so the result is the lowest such index, and the edge
            // stays unchanged when none is found.
            for (int i = range_real.Begin; i >= range_test_front.Begin; i--)
            {
                if (MyBase.ISVALIDATA(dat[i]))
                {
                    if (dat[i] < threshold)
                    {
                        borderbegin_grid = i;
                    }
                }
            }
            // Same walk toward the end, leaving the highest index below threshold; it stops before
            // range_test_front.End, so that grid is not tested.
            for (int i = range_real.End; i < range_test_front.End; i++)
            {
                if (MyBase.ISVALIDATA(dat[i]))
                {
                    if (dat[i] < threshold)
                    {
                        borderend_grid = i;
                    }
                }
            }
        }

        public override bool FindFilm(Misc.DIRECTION direction, int posOfGrid, int gridBegin, int[] dat)
        {           
            getViewReponse = new BorderSearchGetViewReponse { direction = direction, posOfGrid = posOfGrid, gridBegin = gridBegin, dat = dat };
            UpdateTime = DateTime.Now;

            // Valid is in position units, and dividing by posOfGrid then subtracting gridBegin
            // gives indices into dat; e.g. 500 / 10 - 20 = 30.
            int validBorderGridBegin = Valid.Begin / posOfGrid - gridBegin;
            int validBorderGridEnd = Valid.End / posOfGrid - gridBegin;
            int borderGridBegin;
            int borderGridEnd;
            bool isBeginOk, isEndOk;
            if (FindFilm_Threshold(dat, validBorderGridBegin, validBorderGridEnd, out borderGridBegin, out borderGridEnd, out isBeginOk, out isEndOk) == false)
            {//搜边失败
                return false;
            }
            else
            {
                // Example: N2 10, SensorWidth 40 and posOfGrid 10 give (30 + 40) / 10 = 7 grids. A
                // narrower result returns false and leaves all stored borders unchanged.
                int minWidthFoValidBorder = (N2 * 3 + SensorWidth) / posOfGrid;
                if (borderGridEnd - borderGridBegin < minWidthFoValidBorder)
                {//搜索到的边界有效宽度太小
                    return false;
                }
                else
                {//有效的边界宽度还可以

                    FindFilm_Mean(dat, SensorWidth / posOfGrid, this.N2 / posOfGrid, ref borderGridBegin, ref borderGridEnd);

                    // Forward passes write slot 0 and any other direction writes slot 1, so each
                    // direction keeps its own latest edges.
                    int borderIndex = (direction == DIRECTION.FORW ? 0 : 1);
                    BorderWithOk border = borders[borderIndex];
                    //更新搜索出来的实时边界
                    border.value.Begin = (borderGridBegin + gridBegin) * posOfGrid - SensorWidth / 2;
                    // Grid indices map back to positions widened by half the sensor width; e.g.
                    // grids 30 to 70 with gridBegin 20, posOfGrid 10 and SensorWidth 40 give 480
                    // to 920.
                    border.value.End = (borderGridEnd + gridBegin) * posOfGrid + SensorWidth / 2;
                    border.isBeginOk = true;
                    border.isEndOk = true;
                    border.UpdateReal(SensorWidth);//实际边界根据传感器宽度更新


                    // With both slots valid, Border is the average of their real edges; with only
                    // this slot valid, it is copied. Otherwise Border keeps its old value, while
                    // Width and Mid are still refreshed from it.
                    if (borders.All(b => b.value.IsValid))
                    {//两个都有效，用两个的均值作为边界
                        Border.Begin = (int)borders.Average(b => b.real.Begin);
                        Border.End = (int)borders.Average(b => b.real.End);
                    }
                    else//一个有效，就用一个有效的作为边界
                    if (border.value.IsValid)
                    {
                        Border.Copy(border.real);
                    }
                    getViewReponse.border = border.real;
                    Width = Border.Width;
                    Mid = Border.Mid;
                    return true;
                }
            }
        }
    }
}
