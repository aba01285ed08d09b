/*
 * Shared palette of eight fixed WPF brushes; the list itself is mutable and shared by every
 * caller.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace LANROTEC.ControlLibrary.Themes
{
    public static class Styles
    {
        /// <summary>
        /// 区域(曲线)的颜色, 依次使用
        /// </summary>
        public static List<Brush> AreaColors { get; } = new List<Brush>()
        {
            Brushes.RoyalBlue, Brushes.OrangeRed, Brushes.ForestGreen, Brushes.DarkOrchid, Brushes.Goldenrod, Brushes.Teal, Brushes.SaddleBrown, Brushes.DeepPink
        };
    }
}
