/*
 * Builds per-bolt AD averages on the fly as samples arrive in order, using working slots 1 to 19
 * that each track one bolt range from the bolt map. The per-sample UpdateBoltAD converts the
 * position through the map's PositionExchange and closes every tracked bolt the position has moved
 * past. It adds the sample to the bolts still open, then opens the next bolts reached; FindBolt
 * seeds the slots when none is active. The public overload runs a block of grid samples through
 * that path and returns the closed bolts aligned to the map's numbering. Slot state persists
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANROTEC.Thick.Base.IService;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    public class DynBoltAD
    {
        private IBoltMapBase boltmap;
        // 每個螺栓 AD 計算
        private const int NBOLTS_AD = 20;
        /// <summary>
        /// Per slot: the tracked range index (-1 when free), the sum of non-NULL samples and their
        /// count; the bolt's value is sum / count.
        /// </summary>
        private int[] boltADIndex = new int[NBOLTS_AD];
        private int[] boltADSum = new int[NBOLTS_AD];
        private int[] boltADCnt = new int[NBOLTS_AD];
        // Bolts closed on the same sample before the one returned through the out parameters.
        private List<int> extraBoltIndex = new List<int>();
        private List<int> extraBoltAD = new List<int>();

        public DynBoltAD(IBoltMapBase boltmap)
        {
            this.boltmap = boltmap;
        }

        /// <summary>
        /// Frees slots 1 to 19; no loop reads slot 0. Fresh arrays hold index 0 everywhere, so
        /// without this every slot would track range 0.
        /// </summary>
        public void Init()
        {
            for (int i = 1; i < NBOLTS_AD; i++)
            {
                boltADIndex[i] = -1;
                boltADSum[i] = boltADCnt[i] = 0;
            }
        }
        // ad: AD value
        // position: 量測刀座在 Z 軸 NC 空間 位置值
        // direction : 測量刀座移動方向(0 binary door, 1 是 airbag door)
        // boltIndex : AD值對應螺栓索引
        // boltAD : 螺栓 AD
        // return : true 螺栓 AD 值計算完成
        private bool UpdateBoltAD(int ad, int position, DIRECTION direction, out int boltIndex, out int boltAD)
        {
            // Extras are cleared on every call, so they describe only the sample just processed
            // and must be read before the next call.
            boltAD = MyBase.NULL_VALUE;
            boltIndex = -1;
            bool compute = false;
            extraBoltIndex.Clear();
            extraBoltAD.Clear();

            int start_index; IEnumerable<Range> ranges; boltmap.GetBolts(out start_index, out ranges);
            int cnt = ranges.Count();

            position = boltmap.PositionExchange(direction, position);
            switch (direction)
            {
                case DIRECTION.DIR_AIRBAG:
                    // 移除過期螺檀
                    int start_i = int.MinValue; 
                    // Moving toward larger positions, a slot closes once the position passes its
                    // range End. start_i keeps the highest tracked range, including ones closed in
                    // this call, so new bolts open after it. Slots indexing past the current range
                    // count are skipped.
                    for (int i = 1; i < NBOLTS_AD; i++)
                    {
                        if (boltADIndex[i] >= 0)
                        {
                            if (boltADIndex[i] >= cnt) continue;
                            // 更新 start_i
                            if (boltADIndex[i] > start_i) start_i = boltADIndex[i];

                            int endPos = ranges.ElementAt(boltADIndex[i]).End;
                            // If several slots close on the same sample, the earlier ones are kept
                            // in extraBoltIndex and extraBoltAD before boltIndex and boltAD are overwritten.
                            if (position > endPos)
                            {
                                int tad = MyBase.NULL_VALUE;
                                // A closed bolt that saw no valid samples reports NULL_VALUE.
                                if (boltADCnt[i] > 0)
                                    tad = boltADSum[i] / boltADCnt[i];
                                if (compute) { extraBoltIndex.Add(boltIndex); extraBoltAD.Add(boltAD); }
                                boltAD = tad;
                                boltIndex = boltADIndex[i];
                                compute = true;
                                boltADIndex[i] = -1; boltADSum[i] = boltADCnt[i] = 0;
                            }
                            else
                            {
                                // The sample goes into every bolt still open, so overlapping
                                // ranges share it.
                                if (ad != MyBase.NULL_VALUE)
                                {
                                    boltADSum[i] += ad;
                                    boltADCnt[i]++;
                                }
                            }
                        }
                    }
                    // With no slot tracking a valid range, slots are reassigned from scratch with
                    // empty sums, so this sample itself is not counted.
                    if(start_i == int.MinValue)
                    {
                        FindBolt(position);
                    }
                    else
                    {
                        // Opens ranges after start_i while their Begin lies below the position,
                        // each seeded with this sample. With start_i 4 and the position past the
                        // Begin of ranges 5 and 6 but not 7, slots open for 5 and 6; running out
                        // of slots also stops the loop.
                        for (int i = 1; (start_i + i) < cnt; i++)
                        {
                            if (position > ranges.ElementAt(start_i + i).Begin)
                            {
                                int freei = GetFreeBoltAD();
                                if (freei < 0)
                                    break; // full
                                boltADIndex[freei] = start_i + i;
                                if (ad != MyBase.NULL_VALUE)
                                {
                                    boltADCnt[freei] = 1;
                                    boltADSum[freei] = ad;
                                }
                                else
                                {
                                    boltADCnt[freei] = 0;
                                    boltADSum[freei] = 0;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    break;
                case DIRECTION.DIR_BINARY:
                    int end_i = Int32.MaxValue; 
                    // Mirror case for decreasing positions: a slot closes once the position drops
                    // below its Begin, or at any position of 0 or less. end_i keeps the lowest
                    // tracked range so new bolts open below it.
                    for (int i = 1; i < NBOLTS_AD; i++)
                    {
                        if (boltADIndex[i] >= 0)
                        {
                            if (boltADIndex[i] >= cnt) continue;
                            // 更新 end_i
                            if (boltADIndex[i] < end_i) end_i = boltADIndex[i];

                            // 計算移動區間是螺栓 AD 值
                            if (position < ranges.ElementAt(boltADIndex[i]).Begin ||
                                position <= 0 )
                            {
                                int tad = MyBase.NULL_VALUE;
                                if (boltADCnt[i] > 0)
                                {
                                    tad = boltADSum[i] / boltADCnt[i];
                                }
                                if (compute) { extraBoltIndex.Add(boltIndex); extraBoltAD.Add(boltAD); }
                                boltAD = tad;
                                boltIndex = boltADIndex[i];
                                compute = true;
                                boltADIndex[i] = -1;
                                boltADSum[i] = boltADCnt[i] = 0;
                            }
                            else
                            {
                                if (ad != MyBase.NULL_VALUE)
                                {
                                    boltADSum[i] += ad;
                                    boltADCnt[i]++;
                                }
                            }
                        }
                    }
                    if(end_i == Int32.MaxValue)
                        FindBolt(position);
                    else
                    {
                        // Opens ranges below end_i, nearest first, while the position is still
                        // under their End.
                        for (int i = 1; (end_i - i) >= 0; i++)
                        {
                            if (position < ranges.ElementAt(end_i - i).End)
                            {
                                int freei = GetFreeBoltAD();
                                if (freei < 0)
                                    break; // full
                                boltADIndex[freei] = end_i - i;
                                if (ad != MyBase.NULL_VALUE)
                                {
                                    boltADCnt[freei] = 1;
                                    boltADSum[freei] = ad;
                                }
                                else
                                {
                                    boltADCnt[freei] = 0;
                                    boltADSum[freei] = 0;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    break;
            }

            return compute;
        }
        
        // 依據給訂位置找尋螺栓
        private void FindBolt(int position)
        {
            int start_index; IEnumerable<Range> ranges; boltmap.GetBolts(out start_index, out ranges);
            int cnt = ranges.Count();

            // ----------- 找到螺栓區域，並分配給區域 ----------
            int pi;
            // Writes from slot 1 upward without checking occupancy, assigning each range that
            // contains the position. Ranges ending before it are skipped, and the scan stops at
            // the first range beginning after it, at a position of 0 or less, or after slot 19.
            int freei = 1;
            for (pi = 0; pi < cnt; pi++)
            {
                if (position > ranges.ElementAt(pi).End)
                { // 太前面的螺栓捨棄
                    continue;
                }
                else if (position < ranges.ElementAt(pi).Begin ||
                        position <= 0 )
                { // 沒有期望中的螺栓
                    break;
                }
                else
                { // 加入的螺栓區域中
                    boltADIndex[freei] = pi;
                    boltADSum[freei] = boltADCnt[freei] = 0;
                    freei++;
                    if (freei >= NBOLTS_AD) break;
                }
            }
            // ----------------------------------------------
        }

        /// <summary>
        /// Lowest free slot from 1 upward, or -1 when all are in use.
        /// </summary>
        private int GetFreeBoltAD()
        {
            for (int i = 1; i < NBOLTS_AD; i++)
                if (boltADIndex[i] < 0)
                    return i;
            return -1;
        }

        /// <summary>
        /// 同時交付多個 AD 值更新螺栓AD值
        /// </summary>
        /// <param name="data">多個 AD 值</param>
        /// <param name="start_pos">data[0] 座標</param>
        /// <param name="posOfGrid">pulse of length of grid</param>
        /// <param name="direction"></param>
        /// <param name="start_boltIndex">MapToBolt 後第一個有效資料的 boltmap index </param>
        /// <param name="boltAD"> start_boltIndex 到 start_boltIndex + boltAD.Length - 1 有效</param>
        /// <returns>是否可以映射</returns>
        public bool UpdateBoltAD(int[] data, int start_pos, int posOfGrid, DIRECTION direction, out int start_boltIndex, out int[] boltAD)
        {
            int boltmap_size = boltmap.NBolts;
            // Positions snap to the grid: with start_pos 1050 and posOfGrid 100, start_index is 10
            // and data[2] is processed at 1200.
            int start_index = start_pos / posOfGrid;

            start_boltIndex = -1;
            List<int> arry_boltAD = new List<int>();
            // Keyed by bolt index so results come out ascending; a bolt closed twice in one block
            // keeps its later value.
            SortedDictionary<int, int> closed = new SortedDictionary<int, int>();
            for (int i = 0; i < data.Length; i++)
            {
                int boltIndex, bolt_AD;
                bool compute = UpdateBoltAD(data[i], (start_index+i) * posOfGrid, direction, out boltIndex, out bolt_AD);
                if (compute)
                {
                    // Every bolt completed on this sample is kept under its own bolt index.
                    closed[boltIndex] = bolt_AD;
                    for (int k = 0; k < extraBoltIndex.Count; k++) closed[extraBoltIndex[k]] = extraBoltAD[k];
                }
            }
            // Completed values are taken as consecutive bolts starting at the lowest bolt index.
            foreach (KeyValuePair<int, int> kv in closed)
            {
                if (start_boltIndex == -1) start_boltIndex = kv.Key;
                arry_boltAD.Add(kv.Value);
            }

            if (arry_boltAD.Count() == 0)
            {
                boltAD = null;
                return false;
            }
            else
            {
                // After conversion, a negative start drops leading values one per step until it
                // reaches 0, and values past NBolts are cut from the end. With lowest key 1,
                // start_index 2 and FirstBoltNo 5, the start becomes -2 and two values are
                // dropped.
                start_boltIndex = GetInfoBoltIndex(start_boltIndex);
                while (start_boltIndex < 0 && arry_boltAD.Count() > 0)
                {
                    arry_boltAD.RemoveAt(0);
                    start_boltIndex++;
                }
                while ((start_boltIndex + arry_boltAD.Count() > boltmap_size) && arry_boltAD.Count() > 0)
                {
                    arry_boltAD.RemoveAt(arry_boltAD.Count() - 1);
                }
                boltAD = arry_boltAD.ToArray();
                // Trimming can leave nothing; boltAD is then an empty array, not null, and the
                // result is false.
                if (boltAD.Count() > 0)
                    return true;
                else
                    return false;
            }
        }

        private int GetInfoBoltIndex(int curr_boltindex)
        {
            int start_index; IEnumerable<Range> ranges; boltmap.GetBolts(out start_index, out ranges);
            // Same shift as shiftNo in Map, so range i maps to bolt slot i + start_index -
            // FirstBoltNo.
            int endBodltIndex = start_index- boltmap.FirstBoltNo;
            return curr_boltindex + endBodltIndex;
        }

    }

}
