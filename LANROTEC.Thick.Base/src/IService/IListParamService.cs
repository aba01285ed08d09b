/*
 * Manages named product parameter sets. GetList and Read reply through asynchronous callbacks, and
 * Del removes a set by product name.
 */
using FObjBase;

namespace LANROTEC.Thick.Base.IService
{
    public interface IListParamService
    {
        void Apply();

        void GetList(AsyncCBHandler asyncDelegate, object asyncState);

        void Del(string productname);

        void Read(string productname, AsyncCBHandler asyncDelegate, object asyncState);
    }
}
