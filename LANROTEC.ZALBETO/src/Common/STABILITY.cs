/*
 * Defines stability results with explicit values: zero is idle, negative values name error causes,
 * and positive values mark correlation success.
 */
namespace LANROTEC.ZALBETO.Common
{
    public enum STABILITY
    {
        IDLE = 0,
        ERROR_NO_ARRIVE = -1,
        ERROR_POSITION_NOTSURE = -2,
        ERROR_SIGMA_OVERSIZE = -3,
        ERROR_ROTATE_CHANGED = -4,
        ERROR_THICK_CHANGED = -5,
        ERROR_PARAM_CHANGED = -7,
        ERROR_CORREL = -6,
        OK_HEAT_AND_THICK_CORREL = 3,
        OK_CORREL = 2,
    }
}
