/*
 * Carries one row of per-branch, per-salesperson commission totals, without brand columns; its
 * property names match the query's aliases.
 */
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSalemanCommissionsBrandSumDTO: EVMETOR.ESHOP5.Application.Core.BaseReportDTO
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
