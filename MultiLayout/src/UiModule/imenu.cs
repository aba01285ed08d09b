/*
 * Menu entry contract: a read-only title, a settable brush and a click action.
 */
using System.Windows.Media;

namespace MultiLayout.UiModule
{
    public interface IMenu
    {
        string Title { get; }
        Brush Brush { get; set; }
        void OnClick();
    }
}
