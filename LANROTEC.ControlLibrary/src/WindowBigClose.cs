/*
 * Base dialog window with tool-window chrome, opened centered on its owner, sized to its content
 * and not resizable by the user.
 */
using System.Windows;

namespace LANROTEC.ControlLibrary
{
    /// <summary>
    /// 触摸屏用的对话框: 工具窗口, 在拥有者中间打开
    /// </summary>
    public class WindowBigClose : Window
    {
        public WindowBigClose()
        {
            WindowStyle = WindowStyle.ToolWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
        }
    }
}
