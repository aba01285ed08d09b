/*
 * Exposes a single read-only DynArea object to users of the service.
 */
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface IDynAreaService
    {
        DynArea DynArea { get; }
    }
}
