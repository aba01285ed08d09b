/*
 * Groups an area status and error result with a surplus value and two fixed-size byte buffers.
 */
using BriveNia;
namespace LANROTEC.Thick.Base.Common
{
    public class AccessInfo
    {
        public AREA_STATUS status;
        public AREA_ERR ret;
        public ushort surplus;
        public byte[] code = new byte[7];
        public byte[] access = new byte[8];
    }
}
