/*
 * Values are list positions in Colors.AreaColors, so they need not be consecutive.
 */
namespace LANROTEC.Thick.Blowing.UI.Fix.Client.Themes
{
    /// <summary>
    /// Colors.AreaColors 中的序号
    /// </summary>
    public enum Color
    {
        Trend_NormalSolid = 0,
        Trend_NormalOutLine = 3,
        Trend_UnnormalSolid = 2
    }
}
