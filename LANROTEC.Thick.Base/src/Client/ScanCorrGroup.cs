/*
 * Client copy of a scan correction group, holding forward and backward integer lists. Each list is
 * refilled from server data and then raises PropertyChanged with that list's name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using LANROTEC.Thick.Base.IService;

namespace LANROTEC.Thick.Base.Client
{
    /// <summary>
    /// 客户端的扫描校正组: 服务器推送的正反向数据
    /// </summary>
    public class ScanCorrGroup : IScanCorrGroup
    {
        public int AvgAD { get; set; }

        public List<int> ForwDatas { get; } = new List<int>();

        public List<int> BackwDatas { get; } = new List<int>();

        public event PropertyChangedEventHandler PropertyChanged;

        public void UpdateForwDatas(List<int> datas)
        {
            // Clears and refills the existing list instead of replacing it, so holders of this
            // list instance see the new contents.
            ForwDatas.Clear();
            ForwDatas.AddRange(datas);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ForwDatas)));
        }

        public void UpdateBackwDatas(List<int> datas)
        {
            BackwDatas.Clear();
            BackwDatas.AddRange(datas);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackwDatas)));
        }
    }
}
