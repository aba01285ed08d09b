/*
 * Fixed object ids that OBJProxy uses to register each service proxy on the object system.
 */
namespace LANROTEC.ZALBETO.OBJ_INTERFACE
{
    public class OBJ_INTERFACE_ID
    {
        public const uint FEEDBACK_ID =  31000;
        public const uint HEATBUF_ID = 31002;
        public const uint HEATCELL_ID = 31003;
        public const uint BULKDB_ID = 31004;
        public const uint WARNING_OBJ_ID = 20000;
    }
}
