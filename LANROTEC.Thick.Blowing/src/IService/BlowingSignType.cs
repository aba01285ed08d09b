/*
 * Lists the signal types, with fixed values from zero to two.
 */
namespace LANROTEC.Thick.Blowing.IService
{
    /// <summary>
    /// 信号类型
    /// </summary>
    public enum BlowingSignType
    {
        Short = 0,
        Long = 1,
        KICK = 2,
    }
}
