using FObjBase;

namespace LANROTEC.Thick.Blowing.IService
{
    /// <summary>
    /// Remote-facing operations on stored settings, keyed by product name; results come back
    /// through the callback rather than a return value.
    /// </summary>
    public interface IBlowingFixProfileService
    {
        void GetList(AsyncCBHandler asyncDelegate, object asyncContext);
        void Del(string productname);
        void Read(string productname, AsyncCBHandler asyncDelegate, object asyncContext);
    }
}
