/*
 * Starts gage motion: StartP1, or StartP2 in a STARTP2_MODE, with an optional target position.
 */
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface ITDGageService
    {
        void StartP1();

        void StartP2(STARTP2_MODE mode);

        void StartP2(STARTP2_MODE mode, int targetpos);
    }
}
