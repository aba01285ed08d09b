/*
 * Password dialog. Authorize reads password.json on every call and shows the dialog modally, owned
 * by the main window. It grants access only when the typed password matches a listed one whose
 * level is at least the level set for the page.
 */
using System.Linq;
using System.Windows;
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Base.Server;

namespace LANROTEC.Thick.Base.UI
{
    /// <summary>
    /// 输入密码; 密码的等级不低于界面要求的等级 (password.json) 才可进入
    /// </summary>
    public partial class WdPassword : WindowBigClose
    {
        public WdPassword()
        {
            InitializeComponent();
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// 界面 uiName 的授权: 没有列出的界面, 需要任意一个正确的密码
        /// </summary>
        public static bool Authorize(string uiName)
        {
            var password = new Password("password.json");
            var w = new WdPassword() { Owner = Application.Current.MainWindow };
            if (w.ShowDialog() != true)
                return false;
            var pw = password.PWs.Find(p => p.Password == w.passwordBox.Password);
            if (pw == null)
                return false;
            var uiLv = password.UiLvs.Find(u => u.UiName == uiName);
            // A page that is not listed needs level 0, so any matching password passes. A password
            // of level 2 fails for a page of level 3.
            return pw.Level >= (uiLv == null ? 0 : uiLv.Level);
        }
    }
}
