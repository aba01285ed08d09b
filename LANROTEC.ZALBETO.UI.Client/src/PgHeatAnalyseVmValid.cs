/*
 * Decides whether both records can be compared.
 */
namespace LANROTEC.ZALBETO.UI.Client
{
    using System.Linq;

    public partial class PgHeatAnalyseVm
    {
        /// <summary>
        /// 两个记录都有数据, 并且厚度与加热量至少有 BoltCnt 个
        /// </summary>
        bool IsValid()
        {
            if (ucThickHeatVms == null)
                return false;
            // All returns true for an empty list, so only a null list is rejected up front.
            return ucThickHeatVms.All(vm => vm.IsVaild
                && vm.GetThickPercents().Length >= feedback.BoltCnt
                && vm.GetHeats().Length >= feedback.BoltCnt);
        }
    }
}
