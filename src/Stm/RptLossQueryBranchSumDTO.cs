/*
 * One branch row of the loss-rate report: the branch prefix and name, two nullable summed
 * quantities, and jo_rate as formatted percentage text set by the export handlers.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptLossQueryBranchSumDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        /// <summary>
        /// 入库数量：实际判定为入库类型的进销存数量:直接加和pi_qty(采购入库数量)、di_qty(定单入库数量)计算
        /// </summary>
        public decimal? di_qty { get; set; }

        /// <summary>
        /// 报损数量：报损单中的实际报损数量
        /// </summary>
        public decimal? jo_qty { get; set; }

        /// <summary>
        /// 报损率：报损数量 / 入库数量
        /// </summary>
        public string jo_rate { get; set; }
    }
}
