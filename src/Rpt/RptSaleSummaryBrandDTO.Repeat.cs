/*
 * Holds one row of the brand sales summary, with properties named after the brand query's column
 * aliases. The exception is sale_rate: the query does not select it, and it is filled in during
 * export as the brand's share of sales.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryBrandDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public decimal? so_qty { get; set; }
        public decimal? so_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? avg_profit_amt { get; set; }
        public decimal? avg_rate { get; set; }
        public decimal? not_tax_amt { get; set; }
        public decimal? not_tax_cost_amt { get; set; }
        public decimal? kb_sale_amt { get; set; }
        public decimal? sale_rate { get; set; }
    }
}
