/*
 * Holds one row of the branch sales report, with property names matching the query's column
 * aliases. profit_rate is profit over amount, and is 0 when so_amt is 0.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchSaleReportDTO : BaseReportDTO, IKBDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public decimal? so_qty { get; set; }

        public decimal? so_amt { get; set; }

        public decimal? avg_cost_amt { get; set; }

        public decimal? branch_cost { get; set; }

        public decimal? netmargin_amt { get; set; }

        public decimal? avg_profit_amt { get; set; }

        public decimal? profit_rate { get; set; }

        public decimal? kb_sale_amt { get; set; }

    }
}
