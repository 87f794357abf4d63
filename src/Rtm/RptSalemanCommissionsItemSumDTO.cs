/*
 * Holds one result row of the commission report, and its property names mirror the query's column
 * aliases.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 提成方式统计表(按商品)
    /// </summary>
    public class RptSalemanCommissionsItemSumDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? dpfm_amt { get; set; }
    }
}
