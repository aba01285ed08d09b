/*
 * Lets callers subscribe to fix events from a remote service and switches reporting on or off
 * depending on whether any handler is attached. Registering a handler enables change reports on
 * mask bit 1. Removing the last handler disables them, and a reconnect re-enables them if handlers
 * remain. Reports with info id 1 are deserialized from JSON and raised to the handlers.
 */
using System;
using System.Linq;
using Misc;
using FObjBase;

using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.OBJ_INTERFACE;

using Newtonsoft.Json;
using AutoMapper;

using System.Runtime.CompilerServices;
using LANROTEC.Thick.Base.IService;

namespace LANROTEC.Thick.Base.Client
{
    public class FixServiceClient: FObjServiceClient, IFixService
    {
        #region function
        public FixServiceClient(uint serviceId) : base(serviceId)
        {
        }

        public FixServiceClient(uint serviceId, string connName) : base(serviceId, connName)
        {
        }

        public void RegistTimeGridEvent(FixEventHandler handler)
        {
            FixEvent += handler;
            CurrObjSys.SenseConfigEx(mConn, mServerID, ID, Misc.MyBase.BIT(1), SENSE_CONFIG.CHANGE_REPORT);
        }

        public void UnRegistTimeGridEvent(FixEventHandler handler)
        {
            FixEvent -= handler;

            // Reporting is switched off only after the last handler is removed, so other
            // subscribers keep receiving events.
            if (FixEvent == null)
            {
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, Misc.MyBase.BIT(1), SENSE_CONFIG.REPORT_DISABLE);
            }
        }

        #endregion

        #region events
        event FixEventHandler FixEvent;

        #endregion

        #region  function overRides
        public override void ConnectNotify(IFConn from)
        {
            base.ConnectNotify(from);

            if (from.IsConnected)
            {
                // Re-sends the subscription after a reconnect only when a handler is still
                // attached.
                if (FixEvent != null)
                {
                    uint senseSign = Misc.MyBase.BIT(1);
                    CurrObjSys.SenseConfigEx(mConn, mServerID, ID, senseSign, SENSE_CONFIG.CHANGE_REPORT);
                }
            }
        }
       public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            switch (infoid)
            {
                case 1:
                    {
                        var f = Misc.Converter.BytesToString(infodata);
                        FixEventArgs e = JsonConvert.DeserializeObject<FixEventArgs>(f);
                        // Other info ids are ignored, and with no handlers attached the
                        // deserialized arguments are simply dropped.
                        FixEvent?.Invoke(this, e);
                    }
                    break;
            }
        }
        #endregion
    }
}
