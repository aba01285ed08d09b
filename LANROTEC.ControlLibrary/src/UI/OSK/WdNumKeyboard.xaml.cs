/*
 * A numeric keypad window that edits a copy of a TextBox's text and writes it back on Enter. Open
 * stores the box, copies its text into Result and starts a one-shot timer whose tick shows the
 * window modally. The first digit, dot or sign press clears the copied text instead of appending
 * to it, and backspace clears everything. Enter assigns Result to the box and raises LostFocus on
 * it before closing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;



namespace LANROTEC.ControlLibrary.UI.OSK
{
    /// <summary>
    /// Interaction logic for WdNumKeyboard.xaml
    /// </summary>
    public partial class WdNumKeyboard : Window, INotifyPropertyChanged, IVirtualKeyboard
    {
        private System.Windows.Controls.TextBox textbox = null;
        DispatcherTimer timer = null;

        /// <summary>
        /// Never set back to true in this class, so only the first press after construction clears
        /// the copied text.
        /// </summary>
        bool press1st = true;

        public WdNumKeyboard()
        {
            InitializeComponent();

            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
            // Interval of 0.5 ms; stopping in the tick makes ShowDialog run once per Open.
            timer.Interval = TimeSpan.FromMilliseconds(0.5);
        }

        void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            ShowDialog();
        }

        public void Open(System.Windows.Controls.TextBox textbox)
        {
            this.textbox = textbox;
            this.Result = textbox.Text;
            this.timer.Start();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.textblock_result.DataContext = this;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            if (press1st)
            {
                press1st = false;
                Result = "";
            }

            // The key's caption is read from the button's TextBlock content; a second "." is
            // ignored, so "3.1" stays "3.1".
            string text = ((sender as Button).Content as TextBlock).Text;
            if (text == ".")
            {
                if (Result.Contains("."))
                    return;
            }
            Result += text;
        }

        private void button_backspace_Click(object sender, RoutedEventArgs e)
        {
            if (press1st)
            {
                press1st = false;
            }
            Result = "";
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button_enter_Click(object sender, RoutedEventArgs e)
        {
            if (textbox != null)
            {
                textbox.Text = Result;
                textbox.RaiseEvent(new RoutedEventArgs(TextBox.LostFocusEvent)); //强制触发事件
            }
            Close();
        }

        private void button_symbol_Click(object sender, RoutedEventArgs e)
        {
            if (press1st)
            {
                press1st = false;
                Result = "";
            }

            if (string.IsNullOrEmpty(Result))
            {
                Result = "-";
            }
            else
            {
                // Toggles a leading minus: "12" becomes "-12" and "-12" becomes "12".
                if (Result[0] == '-')
                    Result = Result.Substring(1);
                else
                    Result = "-" + Result;
            }
        }

        public string Result { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
