/*
 * Holds the gage start-up parameters, written through setters with Apply alongside. They cover
 * scan length and grid, encoder scales, the film velocity source and threshold, and the
 * data-validity source. They also cover motion velocities and acceleration and deceleration times,
 * plus the database path and retention.
 */
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface IInitParamService : INotifyPropertyChanged
    {
        int PosLength { get; set; }

        bool IsTimeGridAdvEnabled { get; set; }

        int ADLag { get; set; }

        /// <summary>
        /// PosOfGrid has no setter here, while ILanrotecADService and IGetSampleService let callers
        /// set it.
        /// </summary>
        int PosOfGrid { get; }

        int AutoOrgInterval { get; set; }

        double Encoder1_mmpp { get; set; }

        double Speed1Scale { get; set; }

        FilmVSRC FilmVSrc { get; set; }

        /// <summary>
        /// FilmVThreshold is an int here but a double in IFilmPositionDetectService, so passing it
        /// between the two crosses numeric types.
        /// </summary>
        int FilmVThreshold { get; set; }

        double Encoder2_mmpp { get; set; }

        /// <summary>
        /// Encoder2_comp is a float, while the other encoder figures are doubles.
        /// </summary>
        float Encoder2_comp { get; set; }

        double MmOfR { get; set; }

        DATAVALIDSRC DataValidSrc { get; set; }

        bool AutoF1F3 { get; set; }

        int ReStartDelay { get; set; }

        bool HasProfileSample { get; set; }

        bool HasHold { get; set; }

        uint VScan { get; set; }

        uint VJOG { get; set; }

        uint VAccuracy { get; set; }

        uint SVelocity { get; set; }

        uint ATime { get; set; }

        uint DTime { get; set; }

        uint HVelocity1 { get; set; }

        uint HVelocity2 { get; set; }

        int DBKeepMonth { get; set; }

        string DbPath { get; set; }

        void Apply();
    }
}
