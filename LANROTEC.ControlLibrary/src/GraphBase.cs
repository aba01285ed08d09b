/*
 * Declares three property contracts for chart controls, which a control can implement separately.
 * IGraphBase carries titles, thresholds, display flags, the chart type and a settings-dialog
 * event; IGraphBase2 carries integer position settings; IGraphBase3 carries two scale settings.
 */
using System;
using System.Windows.Forms.DataVisualization.Charting;

namespace LANROTEC.ControlLibrary
{
    public interface IGraphBase
    {
        string Title { get; set; }
        string Title2 { get; set; }
        bool IsValid { get; set; }
        string CalState { get; set; }
        int EmptyValue { get; set; }
        int Multi { get; set; }
        /// <summary>
        /// SeriesChartType ties implementers to the Windows Forms chart library.
        /// </summary>
        SeriesChartType ChartType { get; set; }
        int Target { get; set; }
        int AutoTarget { get; set; }
        bool IsAutoTarget { get; set; }
        bool IsReversed { get; set; }
        bool IsPercent { get; set; }
        int Alarm { get; set; }
        double YRangePercent { get; set; }
        bool HasCtrlLine { get; set; }
        int CtrlLine { get; set; }

        event EventHandler ShowSettingDialogEvent;
    }

    public interface IGraphBase2
    {
        int FirstBoltNo { get; set; }
        int FirstIndex { get; set; }
        int LastIndex { get; set; }
        int DataFirst { get; set; }
        int DataLast { get; set; }
    }

    public interface IGraphBase3
    {
        double MmOfBolt { get; set; }
        int XInterval { get; set; }
    }
}
