using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// One summary row; rebate_amt is the amount that SaveYSSheet totals over unsettled flows.
    /// </summary>
    public class GFSheetReportSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 返利政策金额
        /// </summary>
        public decimal sheet_amt { get; set; }
        /// <summary>
        /// 返利预付款金额
        /// </summary>
        public decimal rebate_amt { get; set; }
        /// <summary>
        /// 协议方案名称
        /// </summary>
        public string scheme_name { get; set; }
    }
}
