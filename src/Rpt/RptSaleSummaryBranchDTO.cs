/*
 * Holds one row of the branch sales summary, with each property named after a column alias of the
 * branch query. chg_amount and actual_saleAmt are selected only when on_chg_amt is "1".
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryBranchDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO, IKBDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? so_qty { get; set; }
        public decimal? so_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? avg_profit_amt { get; set; }
        public decimal? avg_rate { get; set; }
        public decimal? ao_amt { get; set; }
        public decimal? profitamt { get; set; }
        public decimal? not_tax_amt { get; set; }
        public decimal? not_tax_cost_amt { get; set; }
        public decimal? kb_sale_amt { get; set; }
        public decimal? chg_amount { get; set; }
        public decimal? actual_saleAmt { get; set; }
    }
}
