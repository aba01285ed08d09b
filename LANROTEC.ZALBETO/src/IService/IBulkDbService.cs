/*
 * Declares a service that notifies property changes, exposes the newest record id, and fetches
 * frames by id asynchronously, delivering each result through a callback with a caller-supplied
 * context.
 */
using FObjBase;
using FObjBase.Reflect;
using System.ComponentModel;

namespace LANROTEC.ZALBETO.IService
{
    public interface IBulkDbService : INotifyPropertyChanged
    {
        long LastId { get; }

        [Call(typeof(GetFrameReponse))]
        void GetFrame(long Id, AsyncCBHandler asyncDelegate, object asyncContext);

        [Call(typeof(GetStableFrameReponse))]
        void GetStableFrame(long id, bool isPre, AsyncCBHandler asyncDelegate, object asyncContext);
    }
}
