/*
 * Holds an average and a sigma as one integer value pair.
 */
namespace LANROTEC.ControlLibrary
{
    public struct GraphScan4Data
    {
        public int Avg;
        public int Sigma;
    }
}
