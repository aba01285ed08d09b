/*
 * Holds the list of records returned for a record request, together with a LastID value.
 */
using System.Collections.Generic;

using NLog;

using LANROTEC;
using LANROTEC.Thick;
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.OBJComponents.IService
{
    public class GetRecordReponse<T>
    {
        public int LastID;
        public IList<T> Items;
    }
}
