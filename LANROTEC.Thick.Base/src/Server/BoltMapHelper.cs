/*
 * Turns a strip of grid AD samples into one averaged AD value per bolt, and holds a pair of
 * offset-and-scale conversions between measured positions and bolt positions. Map reads the bolt
 * ranges from the supplied bolt map and converts each range end through that map's BoltExchange.
 * It then averages the samples inside each range, optionally smooths across neighbouring bolts,
 * and places the results into an array as long as the map's bolt count. PositionExchange and
 * BoltExchange on this class read mExChange, and InitExChange resets both entries to identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANROTEC.Thick.Base.IService;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    public class BoltMapHelper
    {
        /// <summary>
        /// Linear conversion parameters; with Offset 0 and Amp 1.0 both conversions below return
        /// their input unchanged.
        /// </summary>
        public class ExChange
        {
            public int Offset { get; set; }
            public double Amp { get; set; } = 1.0;
            public void Init()
            {
                Offset = 0;
                Amp = 1.0;
            }
        }

        private IBoltMapBase boltmap;
        /// <summary>
        /// Index 1 serves DIR_BINARY and index 0 every other direction, so the array must keep two
        /// entries.
        /// </summary>
        public ExChange[] mExChange = new ExChange[2] {new ExChange(),new ExChange()};
        public BoltMapHelper(IBoltMapBase boltmap)
        {
            this.boltmap = boltmap;
        }

        /// <summary>
        /// 應用在交握的 ADCD 資料到螺栓地圖上
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="posBegin">dat[0] 在NC空間位置</param>
        /// <param name="posOfGrid">格子 pluse length</param>
        /// <param name="dat">ADCD 資料</param>
        /// <returns>return boltmap size</returns>
        public int[] Map(DIRECTION direction, int posBegin, int posOfGrid, int[] dat)
        {
            int boltmap_firstboltNo = boltmap.FirstBoltNo;
            int boltmap_size = boltmap.NBolts;

            // Result slot i belongs to the i-th range in the order returned; start_index is used
            // later to align these slots to the map's numbering.
            int start_index; IEnumerable<Range> ranges; boltmap.GetBolts(out start_index, out ranges);
            int cnt = ranges.Count();

            int rcnt = cnt;
            int[] tboltAD = new int[rcnt];

            // Grid j reads dat[j - start_gridindex], so with posBegin 1000 and posOfGrid 100, grid
            // 12 reads dat[2]. Grids outside dat are neither counted nor summed.
            int start_gridindex = posBegin / posOfGrid;
            int len = dat.Length;
            // 把每個螺栓的 AD 下來
            for (int i = 0; i < rcnt; i++)
            {
                int sum = 0;
                int b = 0;
                int c = 0;
                int start = ranges.ElementAt(i).Begin;
                int end = ranges.ElementAt(i).End;
                // Range ends go through the bolt map's own conversion, not this object's
                // mExChange, and both ends are included in the grid loop.
                start = boltmap.BoltExchange(direction, start);  //轉換格點 index
                end = boltmap.BoltExchange(direction, end);  //轉換格點 index

                int start_i = start / posOfGrid;
                int end_i = end / posOfGrid;
                for (int j = start_i; j <= end_i; j++)
                {
                    int index = j - start_gridindex;
                    if (index >= 0 && index < len)
                    {
                        if (MyBase.ISVALIDATA(dat[index]))
                        {
                            sum += dat[index];
                            b++;
                        }
                        c++;
                    }
                }
                // 螺栓 AD 以及格子 AD 有效格子必須大於總格子數三分之一以上
                if (b > c / 3)
                {
                    // Integer division sets the bar: with 7 grids in range c/3 is 2, so 3 valid
                    // samples are needed. With no grids in range, c is 0 and the bolt is
                    // NULL_VALUE.
                    tboltAD[i] = sum / b;
                }
                else
                {
                    tboltAD[i] = MyBase.NULL_VALUE;
                }
            }
            // 去噪平滑化
            int kernel = boltmap.Smooth;
            // Smooth is clamped to 0..10, and 0 turns smoothing off. Each bolt becomes the mean of
            // the valid values within kernel bolts on each side, so kernel 2 averages up to five,
            // skipping NULL_VALUE entries and positions past either end.
            if (kernel < 0) kernel = 0;
            else if (kernel > 10) kernel = 10;
            if (kernel > 0)
            {
                // A separate array keeps every window reading unsmoothed values; writing into
                // tboltAD would feed smoothed values into later windows.
                int[] smooth_boltAD = new int[rcnt];
                for (int i = 0; i < rcnt; i++)
                {
                    int sum = 0;
                    int valid_cnt = 0;
                    int j = i - kernel;
                    for (int p = i + kernel; j <= p; j++)
                    {
                        if (0 <= j && j < rcnt)
                        {
                            if (MyBase.ISVALIDATA(tboltAD[j]))
                            {
                                sum += tboltAD[j];
                                valid_cnt++;
                            }
                        }
                    }
                    if (valid_cnt > 0)
                    {
                        smooth_boltAD[i] = sum / valid_cnt;
                    }
                    else
                    {
                        smooth_boltAD[i] = MyBase.NULL_VALUE;
                    }
                }
                tboltAD = smooth_boltAD;
            }
            // 映射到固定格子數
            int[] boltAD = new int[boltmap_size];
            // Range i lands at slot i + shiftNo, and slots outside that span stay NULL_VALUE. With
            // start_index 3 and FirstBoltNo 1, range 0 fills slot 2 and slots 0 and 1 stay empty;
            // ranges that would pass boltmap_size are dropped.
            int shiftNo = start_index - boltmap_firstboltNo;
            for (int i = 0; i < boltmap_size; i++)
            {
                if (i < shiftNo)
                {
                    boltAD[i] = MyBase.NULL_VALUE;
                }
                else if (i < shiftNo + rcnt)
                {
                    boltAD[i] = tboltAD[i - shiftNo];
                }
                else
                {
                    boltAD[i] = MyBase.NULL_VALUE;
                }
            }
            return boltAD;
        }
 
        // ------------  位置映射螺栓 AD  -----------------
        public void InitExChange()
        {
            for (int i = 0; i < 2; i++)
            {
                ExChange ex = mExChange[i];
                ex.Init();
            }
        }

        public int PositionExchange(DIRECTION direction, int position)
        {
            int i = (direction == DIRECTION.DIR_BINARY) ? 1 : 0;
            ExChange ex = mExChange[i];
            // Inverse of BoltExchange up to truncation: with Offset 100 and Amp 2.0, position 300
            // gives 100, and BoltExchange of 100 gives 300.
            return (int)((position - ex.Offset) / ex.Amp);
        }
        public int BoltExchange(DIRECTION direction, int bolt_pos)
        {
            int i = (direction == DIRECTION.DIR_BINARY) ? 1 : 0;
            ExChange ex = mExChange[i];
            return (int)((bolt_pos * ex.Amp)) + ex.Offset;
        }
    }
}
