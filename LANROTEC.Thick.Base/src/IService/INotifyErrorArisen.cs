/*
 * Lets a service expose an ErrorArisenEvent that listeners can subscribe to.
 */
namespace LANROTEC.Thick.Base.IService
{
    public interface INotifyErrorArisen
    {
        event ErrorArisenEventHander ErrorArisenEvent;
    }
}
