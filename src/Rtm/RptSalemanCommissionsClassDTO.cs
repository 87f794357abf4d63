/*
 * Carries one row of the per-branch, per-salesperson, per-category commission query; its property
 * names match the column aliases, and its sums are nullable decimals.
 */
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSalemanCommissionsClassDTO: EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? dpfm_amt { get; set; }
    }
}
