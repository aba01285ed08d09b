using System.Windows;

namespace LANROTEC.ControlLibrary
{
    public static class MyMessageBox
    {
        /// <summary>
        /// 确定 返回 true, 取消 返回 false
        /// </summary>
        public static bool? Show(string message)
        {
            return MessageBox.Show(message, "", MessageBoxButton.OKCancel) == MessageBoxResult.OK;
        }
    }
}
