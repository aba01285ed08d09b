/*
 * Dialog that works out a new K from one pair of readings; Init must be called first so the old K
 * is set and shown.
 */
using System.Windows;
using LANROTEC.ControlLibrary;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// K 的计算: 新的 K = K × 实际厚度 / 测厚仪的厚度
    /// </summary>
    public partial class WdAHelper : WindowBigClose
    {
        double k;

        /// <summary>
        /// 计算出的 K
        /// </summary>
        public double A { get; private set; }

        public WdAHelper()
        {
            InitializeComponent();
        }

        public void Init(double k)
        {
            this.k = k;
            textBlock_k.Text = k.ToString();
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Both fields must parse and be above zero. Otherwise a warning shows for two seconds
            // and the dialog stays open.
            if (!double.TryParse(textBox_measured.Text, out double measured) || !double.TryParse(textBox_actual.Text, out double actual) || measured <= 0 || actual <= 0)
            {
                Window_WarningTip.Show("异常", "厚度 必须大于 0", System.TimeSpan.FromSeconds(2));
                return;
            }
            // For example, k 1.2, measured 50 and actual 55 give A = 1.32. Setting DialogResult
            // closes the dialog so the caller can read A.
            A = k * actual / measured;
            DialogResult = true;
        }
    }
}
