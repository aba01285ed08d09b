/*
 * Extends BlowingServiceClient with an AD-list query. It inherits all that class's properties,
 * DataEvent and Apply, and names IBlowingFixService as its interface type.
 */
using LANROTEC.Thick.Blowing.IService;
using FObjBase;
using FObjBase.Reflect;
using Misc;
using System;
using System.Runtime.CompilerServices;

namespace LANROTEC.Thick.Blowing.Client {
    public class BlowingFixServiceClient : BlowingServiceClient, IBlowingFixService {
        protected override Type InterfaceType => typeof(IBlowingFixService);

        /// <summary>
        /// The parameter is named serverid here but goes to the same base constructor slot as
        /// serviceId.
        /// </summary>
        public BlowingFixServiceClient(uint serverid) : base(serverid) { }

        public BlowingFixServiceClient(uint serviceId, string connName) : base(serviceId, connName) { }


        public void GetADList(DateTime begin, AsyncCBHandler asyncDelegate, object asyncContext) { Call(obj: new { begin }, asyncDelegate: asyncDelegate, asyncContext: asyncContext); }

    }

}
