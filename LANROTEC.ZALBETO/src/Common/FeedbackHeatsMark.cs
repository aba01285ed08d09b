/*
 * A named array of heat values, stored as one entry of the saved marks list.
 */
namespace LANROTEC.ZALBETO.Common
{
    public class FeedbackHeatsMark
    {
        public string name;
        public int[] heats;
    }
}
