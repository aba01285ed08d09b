/*
 * Response records that carry a thickness/heat frame and its id; the stable-frame variant adds an
 * isPre flag.
 */
using LANROTEC.ZALBETO.Server.Model;
using FObjBase;

namespace LANROTEC.ZALBETO.IService
{
    public class GetFrameReponse
    {
        public long Id;

        public Lc_ThickHeat thickHeat;
    }
    public class GetStableFrameReponse
    {
        public long id;
        public bool isPre;
        public Lc_ThickHeat thickHeat;
    }
}
