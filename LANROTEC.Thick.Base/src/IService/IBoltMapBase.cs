/*
 * Describes how a bolt layout turns scan positions into per-bolt data. It reports the first bolt,
 * the bolt count, the bolt ranges and the scan span, and converts positions and bolt positions for
 * a DIRECTION. InitExChange and CalExChange sit beside the exchange conversions, and InitBoltAD
 * beside UpdateBoltAD. UpdateBoltAD and Map turn grid AD arrays into per-bolt values.
 */
using System.Collections.Generic;
using LANROTEC.Thick.Base.Common;
using Misc;

namespace LANROTEC.Thick.Base.IService
{
    public interface IBoltMapBase
    {
        int FirstBoltNo { get; }

        int NBolts { get; }

        int Smooth { get; set; }

        BORDER_TYPE BorderType { get; }

        void GetBolts(out int boltno1st, out IEnumerable<Range> bolts);

        void GetScanRange(Range boltno, out int posBegin, out int posEnd);

        int GetBoltIndex_fromPos(int pos);

        void InitExChange();

        void CalExChange(DIRECTION direction, Range bolt_r);

        int PositionExchange(DIRECTION direction, int position);

        int BoltExchange(DIRECTION direction, int bolt_pos);

        void InitBoltAD();

        /// <summary>
        /// Returns a bool and hands back both the starting bolt index and the bolt AD array through
        /// out parameters.
        /// </summary>
        bool UpdateBoltAD(int[] data, int start_pos, int posOfGrid, DIRECTION direction, out int start_boltIndex, out int[] boltAD);

        int[] Map(DIRECTION direction, int posBegin, int posOfGrid, int[] dat);
    }
}
