/*
 * Declares access to FurnaceOfSubdivide items, their count, and a PLC proxy system service.
 */
using LANROTEC.ZALBETO.Common;
using LANROTEC.OBJComponents.IService;
using System.Collections.ObjectModel;

namespace LANROTEC.ZALBETO.IService
{
    public interface IFurnaceSystemService
    {
        ObservableCollection<FurnaceOfSubdivide> Fos { get; }

        IPLCProxySystemService PLCos { get; }

        int FosCnt { get; }
    }
}
