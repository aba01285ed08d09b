/*
 * Configures and reports border search. The settable members cover the enable and break-detect
 * flags, the Valid range, and TempAD with its by-set flag. They also cover TempRange with its
 * percent alternative and the N, N2, N3 and SensorWidth sizes, with Apply alongside. Get-only
 * members report the border ranges per direction, Width, Mid, ProductWidth and UpdateTime.
 */
using System;
using System.ComponentModel;
using FObjBase;
using Misc;

namespace LANROTEC.Thick.Base.IService
{
    public interface IBorderSearchService : INotifyPropertyChanged
    {
        bool Enable { get; set; }

        bool IsBreakDetect { get; set; }

        Range Valid { get; set; }

        bool TempADBySet { get; set; }

        int TempAD { get; set; }

        int TempRange { get; set; }

        bool IsTempRangeByPercent { get; set; }

        double TempRangePercent { get; set; }

        int N { get; set; }

        int SensorWidth { get; set; }

        int N2 { get; set; }

        int N3 { get; set; }

        Range Border_Backw { get; }

        Range Border_Forw { get; }

        Range Border { get; }

        int Width { get; }

        int Mid { get; }

        DateTime UpdateTime { get; }

        int ProductWidth { get; }

        /// <summary>
        /// The attribute names BorderSearchGetViewReponse as the result type tied to this
        /// asynchronous call.
        /// </summary>
        [AsyncCb(typeof(BorderSearchGetViewReponse))]
        void GetView(AsyncCBHandler asyncDelegate, object asyncContext);

        void Apply();
    }
}
