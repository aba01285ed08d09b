/*
 * Shows a non-modal tip window and returns at once, closing it after the given duration.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace LANROTEC.ControlLibrary
{
    /// <summary>
    /// 短暂的提示, duration 之后自己关闭
    /// </summary>
    public partial class Window_Tip : Window
    {
        public Window_Tip()
        {
            InitializeComponent();
        }

        public static void Show(string title, string message, TimeSpan duration)
        {
            var w = new Window_Tip();
            w.textBlock_title.Text = title;
            w.textBlock_message.Text = message;
            // A null message collapses the message line so only the title shows.
            w.textBlock_message.Visibility = message == null ? Visibility.Collapsed : Visibility.Visible;
            var timer = new DispatcherTimer() { Interval = duration };
            timer.Tick += (s, e) =>
            {
                // Stopped before closing, so the tick closes the window only once.
                timer.Stop();
                w.Close();
            };
            w.Show();
            timer.Start();
        }
    }
}
