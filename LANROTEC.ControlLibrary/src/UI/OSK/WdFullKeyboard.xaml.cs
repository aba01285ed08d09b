/*
 * Provides a pop-up on-screen keyboard that edits a copy of a TextBox's text and writes it back
 * when Enter is pressed. Open records the target box, loads its text into Result and starts a
 * one-millisecond timer whose tick shows the window modally, so Open itself returns before the
 * dialog blocks. Each change to Result also refreshes ResultView, which the result text block
 * displays either as plain text or masked with asterisks. Key layout state (caps lock, numeric
 * page, dot key) lives in a FullKeyboardViewModel that the keys bind to.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANROTEC.ControlLibrary.UI.OSK
{
    /// <summary>
    /// WdFullKeyboard.xaml 的交互逻辑
    /// </summary>
    public partial class WdFullKeyboard : Window, INotifyPropertyChanged, IVirtualKeyboard
    {

        private System.Windows.Threading.DispatcherTimer timer;
        public event PropertyChangedEventHandler PropertyChanged;
        TextBox textbox = null;
        private FullKeyboardViewModel keyboard;
        /// <summary>
        /// Stays true until the first character key, so that key replaces the loaded text rather
        /// than appending to it.
        /// </summary>
        private bool press1st = true;
        private string result;
        private bool m_IsPwMode = false;
        private string m_ResultView;

        public bool IsPwMode
        {
            get => m_IsPwMode;
            set
            {
                if (m_IsPwMode == value) return;
                m_IsPwMode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPwMode)));
            }
        }
        public string Result
        {
            get { return result; }
            set
            {
                if (result != value)
                {
                    result = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Result)));
                    updateResultView();
                }
            }
        }
        public string ResultView
        {
            get => m_ResultView;
            set
            {
                if (string.Equals(m_ResultView, value, StringComparison.Ordinal)) return;
                m_ResultView = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ResultView)));
            }
        }

        public WdFullKeyboard()
        {
            InitializeComponent();
            keyboard = new FullKeyboardViewModel();
            // The timer only defers ShowDialog out of Open; it stops itself on its first tick.
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = TimeSpan.FromMilliseconds(1);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            this.ShowDialog();
        }
        public void Open(TextBox textbox)
        {
            this.textbox = textbox;
            Result = textbox.Text;
            timer.Start();
        }
        private void updateResultView()
        {
            // In password mode each character becomes one asterisk, so "abc" is shown as "***".
            if (IsPwMode == false)
                ResultView = Result;
            else
            {
                string newstr = "";
                for (int i = 0; i < Result.Length; i++)
                {
                    newstr += "*";
                }
                ResultView = newstr;
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Keys bind to the view model, while the result text block binds to this window's
            // ResultView.
            DataContext = keyboard;
            textblock_result.DataContext = this;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Only this handler clears press1st; space and dot append to the loaded text without
            // clearing it.
            if (press1st == true)
            {
                press1st = false;
                Result = "";
            }
            // The typed character is read from the TextBlock placed inside the button, so each
            // character key's content must be a TextBlock.
            string key = ((sender as Button).Content as TextBlock).Text;
            Result += key;
        }

        private void button_caps_Click(object sender, RoutedEventArgs e)
        {
            keyboard.IsCapsLock = !keyboard.IsCapsLock;
        }

        private void button_backspace_Click(object sender, RoutedEventArgs e)
        {
            // Clears the whole Result, not just the last character.
            Result = "";
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button_123_Click(object sender, RoutedEventArgs e)
        {
            keyboard.Is123 = !keyboard.Is123;
        }

        private void button_space_Click(object sender, RoutedEventArgs e)
        {
            Result += " ";
        }

        private void button_enter_Click(object sender, RoutedEventArgs e)
        {
            if (textbox != null)
            {
                textbox.Text = Result;
                // Raising LostFocus lets any commit-on-blur handlers on the target box act on the
                // new text.
                textbox.RaiseEvent(new RoutedEventArgs(LostFocusEvent));
            }
            Close();
        }
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void button_dot_Click(object sender, RoutedEventArgs e)
        {
            // The character appended comes from the view model's KeyDot.
            Result += keyboard.KeyDot;
        }
    }
}
