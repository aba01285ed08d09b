/*
 * Declares read-only state plus calls that change views or search by an id or a time.
 */
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    /// <summary>
    /// Callers cannot set these properties, so bindings see their changes only through
    /// PropertyChanged.
    /// </summary>
    public interface ITrendGraphVm2: INotifyPropertyChanged
    {
        int AutoKeepNewestTimeRemaining { get; }
        bool IsNewest { get; }
        bool IsLoading { get; }

        void ToNewest();
        void Search(long lastId);
        void Seatch(System.DateTime lastTime);
        void PreView();
        void NextView();
    }
}
