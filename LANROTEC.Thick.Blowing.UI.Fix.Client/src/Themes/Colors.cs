/*
 * Loads five chart-area brushes from the assembly's Colors.xaml into a shared static list, once,
 * on first use of the class.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.Themes
{
    public static class Colors
    {
        public static List<Brush> AreaColors;

        static Colors()
        {
            var resourceDictionary = new ResourceDictionary() { Source = new Uri("pack://application:,,,/LANROTEC.Thick.Blowing.UI.Fix.Client;component/Themes/Colors.xaml") };

            AreaColors = new List<Brush>();
            // Keys run Brushes.ChartArea0 to ChartArea4; a missing or non-SolidColorBrush entry is
            // added as null, keeping indexes aligned.
            for (int i = 0; i < 5; i++)
                AreaColors.Add(resourceDictionary[string.Format("Brushes.ChartArea{0}", i)] as SolidColorBrush);
        }
    }
}
