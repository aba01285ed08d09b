/*
 * Shows a single shared warning window that can loop an alert sound and close itself after a set
 * time. The static Show overloads reuse or create the one instance held in Current, fill in its
 * text and handlers, show it without blocking, start audio and the auto-close timer, and return a
 * new ID. Audio uses NAudio: a WaveOutEvent plays an AudioFileReader, and a PlaybackStopped
 * handler rewinds and replays while isRunning is true. Timeout, the static Stop methods and the OK
 * button all go through timer1_Tick, which stops audio, closes the window and runs the stop
 * handler. StopEvent and OKEvent are static and replaced by every Show.
 */
using NAudio.Wave;
using System;
using System.ComponentModel;
using System.Media;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace LANROTEC.ControlLibrary
{
    /// <summary>
    /// Window_WarningTip.xaml 的交互逻辑
    /// </summary>
    public partial class Window_WarningTip : Window, INotifyPropertyChanged
    {
        private static Window_WarningTip Current = null;
        private static Action StopEvent = null;
        private static Action OKEvent = null;
        /// <summary>
        /// Counts Show calls; Stop(id) compares against it so only the latest tip can be stopped by
        /// ID.
        /// </summary>
        private static int WarningTipID = 0;
        private WaveOutEvent outputDevice;
        private AudioFileReader audioFile;
        private bool isRunning = false;
        private DispatcherTimer timer;
        private string m_Message = "警告";
        private string m_OKContent = "确定";


        public event PropertyChangedEventHandler PropertyChanged;
        public string Message
        {
            get => m_Message;
            set
            {
                if (string.Equals(m_Message, value, StringComparison.Ordinal)) return;
                m_Message = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
            }
        }
        public string OKContent
        {
            get => m_OKContent;
            set
            {
                if (string.Equals(m_OKContent, value, StringComparison.Ordinal)) return;
                m_OKContent = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OKContent)));
            }
        }
        /// <summary>
        /// MinValue or MaxValue means the window stays open until stopped or confirmed.
        /// </summary>
        public TimeSpan Duration = TimeSpan.MinValue;

        public Window_WarningTip()
        {
            InitializeComponent();
            DataContext = this;
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer1_Tick);
            // Covers closing by any route; clearing Current matters because a closed WPF window
            // cannot be shown again, so the next Show builds a new one.
            Closed += (s, e) => { timer.Stop(); stopMusic(); if (Current == this) Current = null; };
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            stopMusic();
            Close();
            Current = null;
            // The stop handler runs after the window has closed and Current is cleared.
            StopEvent?.Invoke();
        }
        public static void Stop()
        {
            Current?.timer1_Tick(null, null);
        }
        public static void Stop(int id)
        {
            // If Show returned 3 and a later Show returned 4, Stop(3) does nothing because
            // WarningTipID is now 4.
            if (WarningTipID == id)
                Stop();
        }
        private void stopMusic()
        {
            // Cleared before Stop so the PlaybackStopped handler raised by stopping does not
            // restart playback.
            isRunning = false;
            if (outputDevice != null)
            {
                outputDevice.Stop();
                outputDevice.Dispose();
                outputDevice = null;
            }
            if (audioFile != null)
            {
                audioFile.Dispose();
                audioFile = null;
            }
        }
        private void playMusic(string musicpath)
        {
            try
            {
                audioFile = new AudioFileReader(musicpath);
            }
            catch
            {
                // An unreadable file leaves the warning showing without sound.
                return;
            }

            outputDevice = new WaveOutEvent();
            outputDevice.Init(audioFile);

            outputDevice.PlaybackStopped += delegate (object s, StoppedEventArgs e)
            {
                if (isRunning)
                {
                    if (audioFile == null) stopMusic();
                    else
                    {
                        // Rewinding and replaying on each stop makes the sound loop for as long as
                        // isRunning stays true.
                        audioFile.Position = 0;
                        outputDevice.Play();
                    }
                }
            };
            outputDevice.Play();
        }
        private void Play(string musicpath)
        {
            if (musicpath == null)
                stopMusic();
            else if (audioFile == null)
                playMusic(musicpath);
            else
            {
                // The same file already loaded keeps playing without restarting; a different file
                // replaces it.
                if (audioFile.FileName != musicpath)
                {
                    stopMusic();
                    playMusic(musicpath);
                }
            }
            isRunning = true;
            // For any other Duration the timer is restarted, so a repeated Show restarts the
            // countdown.
            if (Duration == TimeSpan.MaxValue || Duration == TimeSpan.MinValue)
                timer.Stop();
            else
            {
                timer.Interval = Duration;
                timer.Start();
            }
        }

        public static int Show(string title, string message)
        {
            return Show(title, message, TimeSpan.MaxValue);
        }
        public static int Show(string title, string message, TimeSpan duration)
        {
            return Show(title, message, duration, null);
        }
        public static int Show(string title, string message, TimeSpan duration, string musicpath)
        {
            return Show(title, message, duration, musicpath, null);
        }
        public static int Show(string title, string message, TimeSpan duration, string musicpath, Action stophandler)
        {
            return Show(title, message, duration, musicpath, stophandler, "确定", null);
        }
        public static int Show(string title, string message, TimeSpan duration, string musicpath, Action stophandler, string okcontent, Action okhandler)
        {
            if (Current == null)
            {
                Current = new Window_WarningTip();
            }
            Current.Title = title;
            Current.Duration = duration;
            Current.Message = message;
            Current.OKContent = okcontent;
            StopEvent = stophandler;
            OKEvent = okhandler;
            // Owning the tip with the main window keeps it above that window.
            Current.Owner = Application.Current.MainWindow;
            Current.Show();
            // Play runs after Show, so the countdown starts only once the window is visible.
            Current.Play(musicpath);
            WarningTipID++;
            // Near the top of the int range the ID wraps: reaching 2147483646 resets it to 0, and
            // that call returns 0.
            if (WarningTipID >= Int32.MaxValue - 1) WarningTipID = 0;
            return WarningTipID;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Stop closes the window and runs the stop handler first, then the OK handler runs.
            Stop();
            OKEvent?.Invoke();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Stretches across the full primary screen width and centres vertically using the
            // window's own Height.
            Width = SystemParameters.PrimaryScreenWidth;
            Left = 0;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
        }
    }
}
