/*
 * Contract for an initializer that exposes an integer Level and an OnInit method.
 */
namespace MultiLayout.UiModule
{
    public interface IOnInit
    {
        int Level { get; }
        void OnInit();
    }
}
