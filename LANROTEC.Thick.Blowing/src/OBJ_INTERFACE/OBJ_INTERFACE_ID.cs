/*
 * Fixed numeric IDs, one per remote interface, under which the server proxies are created. The
 * blowing-specific ones run from 30001 to 30012, while the warning and JSON distribution objects
 * use 20000 and 10000.
 */
namespace LANROTEC.Thick.Blowing.OBJ_INTERFACE
{
    public class OBJ_INTERFACE_ID
    {
        public const uint BULK_ID = 30001;
        public const uint BFPROFILE_ID = 30002;
        public const uint CURVE_ID = 30003;
        public const uint INITPARAM_ID = 30004;
        public const uint DYNAREA_ID = 30005;
        public const uint FLYAD_ID = 30006;
        public const uint FIX_ID = 30007;
        public const uint TDGAGE_ID = 30008;
        public const uint RENZIJIA_ID = 30009;
        public const uint BDETECT_ID = 30010;
        public const uint SCANWARNING_ID = 30011;
        public const uint BULKDB_ID = 30012;
        public const uint WARNING_OBJ_ID = 20000;
        public const uint JSONDIST_OBJ_ID = 10000;
    }
}
