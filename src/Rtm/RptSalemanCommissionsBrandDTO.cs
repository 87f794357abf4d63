/*
 * Carries one row of the per-branch, per-salesperson, per-brand commission query; its property
 * names match the column aliases, and its three sums are nullable decimals.
 */
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSalemanCommissionsBrandDTO: EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? dpfm_amt { get; set; }
    }
}
