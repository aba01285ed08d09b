/*
 * Small WPF lookup helpers: one finds an element's window, and the others walk up the visual tree
 * to the nearest ancestor of a type, optionally with a given Name.
 */
using System.Windows;
using System.Windows.Media;

namespace LANROTEC.ControlLibrary
{
    public static class COMMON
    {
        /// <summary>
        /// 控件所在的窗口
        /// </summary>
        public static Window GetWindow(DependencyObject obj)
        {
            return Window.GetWindow(obj);
        }

        /// <summary>
        /// 向上查找 T 类型的父控件, 没有返回 null
        /// </summary>
        public static T GetParent<T>(DependencyObject obj) where T : DependencyObject
        {
            return GetParent<T>(obj, null);
        }

        /// <summary>
        /// 向上查找名字为 name 的 T 类型的父控件, 没有返回 null
        /// </summary>
        public static T GetParent<T>(DependencyObject obj, string name) where T : DependencyObject
        {
            // The walk starts from the parent, so obj itself never matches. Only a
            // FrameworkElement has a Name, so when a name is given, ancestors of other types are
            // skipped.
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            while (parent != null)
            {
                if (parent is T t && (name == null || (parent as FrameworkElement)?.Name == name))
                    return t;
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }
    }
}
