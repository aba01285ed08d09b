/*
 * Builds the list of furnace zones from a PLC group config and registers them with a PLC proxy.
 * The constructor hands plcgroup.json to the proxy with a callback that counts zones from variable
 * owner names, creates that many FurnaceOfSubdivide objects and returns them by name. Init then
 * asks the proxy to sync TempPV, TempSV and IsTempSVChanged for each zone, and starts it.
 * FeedbackHeat reads Fos and FosCnt between construction and Init.
 */
using LANROTEC.ZALBETO.Common;
using LANROTEC.ZALBETO.IService;
using FObjBase;
using Misc;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace LANROTEC.ZALBETO.Server
{
    public class FurnaceSystem : IFurnaceSystemService
    {
        public System.Collections.ObjectModel.ObservableCollection<FurnaceOfSubdivide> Fos { get; } = new System.Collections.ObjectModel.ObservableCollection<FurnaceOfSubdivide>();
        public int FosCnt { get; protected set; }

        public LANROTEC.OBJComponents.IService.IPLCProxySystemService PLCos
        {
            get { return plcos; }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private LANROTEC.OBJComponents.Server.PLCProxySystem plcos = new LANROTEC.OBJComponents.Server.PLCProxySystem();
        #region 构造函数
        public FurnaceSystem()
        {
            AddConfigFile();
        }

        public void Init()
        {
            for (int fpIdx = 0; fpIdx < FosCnt; fpIdx++)
            {
                var columns = new List<string> { "TempPV", "TempSV", "IsTempSVChanged" };
                // The plan name matches the dictionary key built in the config callback, for
                // example Fos[3].
                PLCos.SetPlan($"{nameof(Fos)}[{fpIdx}]", columns, 0);
            }
            plcos.Init();
        }
        #endregion

        #region 私有函数
        private void AddConfigFile()
        {
            plcos.AddConfigFile("plcgroup.json", (plcgroup) =>
                {
                    // FosCnt becomes the highest index found plus one, so owners Fos[0] and
                    // Fos[19] give 20 zones. Indexes between them still get objects, and a group
                    // with no match gives 0.
                    Regex regex = new Regex("Fos\\[([0-9]+)\\]");
                    int maxFos = 0;
                    foreach (var vi in plcgroup.Variables)
                    {
                        var match = regex.Match(vi.OwnerName);
                        if (match.Success)
                        {
                            int readId = int.Parse(match.Groups[1].Value);
                            if (maxFos <= readId) maxFos = readId + 1;
                        }
                    }
                    FosCnt = maxFos;
                    for (int i = 0; i < FosCnt; i++) Fos.Add(new FurnaceOfSubdivide());
                    Dictionary<string, System.ComponentModel.INotifyPropertyChanged> dico = new Dictionary<string, System.ComponentModel.INotifyPropertyChanged>();
                    // These keys must match the owner names in plcgroup.json for the proxy to link
                    // variables to zones.
                    for (int fosidx = 0; fosidx < FosCnt; fosidx++) dico.Add($"{nameof(Fos)}[{fosidx}]", this.Fos[fosidx]);
                    return dico;
                }
            );
        }
        #endregion
    }
}
