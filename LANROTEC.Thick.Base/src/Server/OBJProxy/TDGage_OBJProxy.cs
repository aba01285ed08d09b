/*
 * Exposes an ITDGageService through an FObj: function 2 calls StartP1 without reading the payload,
 * and function 3 parses a Pack_CallStart2 and passes its order and targetpos to StartP2, returning
 * without any call if parsing fails. Other function ids do nothing.
 */
using Misc;
using FObjBase;

using LANROTEC.Thick.Base.OBJ_INTERFACE;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.TDGAGE_OBJ_INTERFACE;

using LANROTEC.Thick.Base.IService;

using Newtonsoft.Json;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class TDGage_OBJProxy : FObjBase.FObj
    {
        ITDGageService mGage;
        public TDGage_OBJProxy(int objsys_idx,uint id,ITDGageService gage) : base(objsys_idx)
        {
            ID = id;
            mGage = gage;
        }
        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            Pack_CallStart2 pack;
            switch (funcid)
            {
                case 2:
                    mGage.StartP1();
                    break;
                case 3:
                    pack = new Pack_CallStart2();
                    if (!pack.TryParse(infodata))
                        return;
                    mGage.StartP2(pack.order,pack.targetpos);
                    break;
            }
        }
    }
}
