/*
 * Tracks film velocity and position from the source chosen by FilmVSrc. Start and Stop control
 * tracking, and Reset comes with or without a starting position. HasReset and ClearResetState
 * expose the reset state, and SetFilmPosAt01 pairs with FilmPosAt01Event. VDistanceWithHeader and
 * VSensorOffset have read-only InUsed counterparts, so a value that is set and the value in use
 * are reported separately.
 */
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface IFilmPositionDetectService : INotifyPropertyChanged
    {
        double FilmVelocity { get; }

        double FilmPosition { get; }

        bool IsRunning { get; }

        double VDistanceWithHeaderInUsed { get; }

        double VSensorOffsetInUsed { get; }

        bool HasReset { get; }

        double FilmVThreshold { get; set; }

        FilmVSRC FilmVSrc { get; set; }

        double Encoder2_mmpp { get; set; }

        double MmOfR { get; set; }

        double VDistanceWithHeader { get; set; }

        double VSensorOffset { get; set; }

        event FilmPosAt01EventHandler FilmPosAt01Event;

        void Reset(double filmPos);

        void Reset();

        void ClearResetState();

        void SetFilmPosAt01(double filmPos);

        void Stop();

        void Start();
    }
}
