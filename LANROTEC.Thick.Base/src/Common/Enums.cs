/*
 * Declares the enumerations that the service interfaces use for AD conversion, control state,
 * curves, borders, data validity and motion modes. Members take implicit values from zero in
 * declaration order unless noted, so inserting or reordering a member changes every later value.
 */
namespace LANROTEC.Thick.Base.Common
{
    public enum AD2ValueFlag
    {
        Revised,
        NoRevised,
        /// <summary>
        /// Normal and SameAsTV_VALUE are aliases sharing value 0 with Revised, so no comparison or
        /// switch can tell the three apart.
        /// </summary>
        Normal = Revised,
        SameAsTV_VALUE = Revised
    }

    public enum BORDER_TYPE
    {
        Null,
        BeginEnd,
        Begin,
        End,
        Mid
    }

    public enum CTRL_STATE
    {
        FIX,
        ORG,
        SCAN,
        FORW,
        BACKW,
        STOP,
        EMGS,
        CORR,
        FIXEXT,
        GETSAMPLE,
        RUNNING,
        DISCONNECTED,
        GAGEINFO,
        PAUSE,
        AUTOSCAN,
        SYNC,
        MEASURESYNC
    }

    public enum CurveCorrectWay
    {
        OnePointIsScale,
        OnePointIsOffset
    }

    public enum CurveType
    {
        E,
        Line,
        X2
    }

    public enum DATAVALIDSRC
    {
        /// <summary>
        /// Numbering starts at 1, so default(DATAVALIDSRC), which is 0, matches no member, and
        /// INVALID ends up as 5.
        /// </summary>
        BYEN2 = 1,
        BYPLC,
        BYINPUT,
        VALID,
        INVALID
    }

    public enum FilmVSRC
    {
        EN2,
        ROUND
    }

    public enum GAGE_TYPE
    {
        Normal,
        BlowingFix,
        BlowingScan,
        Sync
    }

    public enum STARTP2_MODE
    {
        ORG,
        STOP,
        FORW,
        BACKW,
        RUNTO,
        FORW_UNTIL_STOP,
        BACKW_UNTIL_STOP
    }
}
