/*
 * Carries a direction with an integer data array and a double thickness array.
 */
namespace LANROTEC.Thick.Base.Common
{
    public class GridInfo
    {
        public Misc.DIRECTION direction;
        public int[] data;
        public double[] thick;
    }
}
