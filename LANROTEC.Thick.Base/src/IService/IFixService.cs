/*
 * Lets callers subscribe and unsubscribe FixEventHandler callbacks for time-grid events.
 */
namespace LANROTEC.Thick.Base.IService
{
    public interface IFixService
    {
        void RegistTimeGridEvent(FixEventHandler handler);

        void UnRegistTimeGridEvent(FixEventHandler handler);
    }
}
