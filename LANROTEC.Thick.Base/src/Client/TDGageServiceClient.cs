/*
 * Sends start commands to a remote gauge service and receives nothing back: there is no push
 * handling or stored state here. StartP1 calls its function with no payload, while both StartP2
 * overloads send a Pack_CallStart2 under the same function id, differing only in whether targetpos
 * is set.
 */
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.TDGAGE_OBJ_INTERFACE;
using FObjBase;

namespace LANROTEC.Thick.Base.Client
{
    public class TDGageServiceClient : FObjServiceClient, ITDGageService
    {
        const ushort IDFUNC_TDGAGE_START_P1 = 2;
        const ushort IDFUNC_TDGAGE_START_P2_WITHTARGETER = 3;

        public TDGageServiceClient(uint serverid) : base(serverid)
        {
        }

        public TDGageServiceClient(uint serviceId, string connName) : base(serviceId, connName)
        {
        }

        public void StartP1()
        {
            this.CurrObjSys.CallFunctionEx(mConn, mServerID, this.ID, IDFUNC_TDGAGE_START_P1, null);
        }

        public void StartP2(STARTP2_MODE mode)
        {
            Pack_CallStart2 info = new Pack_CallStart2();

            // targetpos is not assigned here, so it keeps Pack_CallStart2's default value.
            info.order = mode;

            this.CurrObjSys.CallFunctionEx(mConn, mServerID, this.ID, IDFUNC_TDGAGE_START_P2_WITHTARGETER, info.ToBytes());
        }

        public void StartP2(STARTP2_MODE mode, int targetpos)
        {
            Pack_CallStart2 info = new Pack_CallStart2();

            info.order = mode;
            info.targetpos = targetpos;

            this.CurrObjSys.CallFunctionEx(mConn, mServerID, this.ID, IDFUNC_TDGAGE_START_P2_WITHTARGETER, info.ToBytes());
        }
    }
}
