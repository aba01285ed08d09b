/*
 * A client proxy for the fix-profile service. It holds a local parameter object and forwards
 * apply, list, delete and read requests to the inherited Call. Each request's inputs are wrapped
 * in an anonymous object named after the parameters.
 */
using LANROTEC.Thick.Blowing.Common;
using LANROTEC.Thick.Blowing.IService;
using FObjBase;
using FObjBase.Reflect;
using System;

namespace LANROTEC.Thick.Blowing.Client {
    public class BlowingFixProfileServiceClient : Reflect_SeviceClient, IBlowingFixProfileService {
        public BlowingFixProfileServiceClient(uint serviceId) : base(serviceId) { }

        public BlowingFixProfileServiceClient(uint serviceId, string connName) : base(serviceId, connName) { }

        protected override Type InterfaceType => typeof(IBlowingFixProfileService);

        /// <summary>
        /// Get-only and created once per client, so the reference never changes, though its
        /// contents can.
        /// </summary>
        public BlowingFixProfileParam Param { get; } = new BlowingFixProfileParam();


        /// <summary>
        /// Sends the argument passed in, which need not be the Param instance held above.
        /// </summary>
        public void Apply(BlowingFixProfileParam param) { Call(obj: new { param }); }

        public void GetList(AsyncCBHandler asyncDelegate, object asyncContext) { Call(obj: null, asyncDelegate: asyncDelegate, asyncContext: asyncContext); }

        /// <summary>
        /// Sends only the product name and no callback.
        /// </summary>
        public void Del(string productname) { Call(obj: new { productname }); }

        public void Read(string productname, AsyncCBHandler asyncDelegate, object asyncContext) { Call(obj: new { productname }, asyncDelegate: asyncDelegate, asyncContext: asyncContext); }


    }

}
