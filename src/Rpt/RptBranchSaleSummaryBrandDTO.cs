/*
 * Row shape for the branch-by-brand sale summary: one record per four-character branch prefix and
 * brand, with nullable decimal totals named after the query's column aliases.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchSaleSummaryBrandDTO:BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public decimal? so_qty { get; set; }

        public decimal? so_amt { get; set; }

        public decimal? avg_cost_amt { get; set; }

        public decimal? avg_profit_amt { get; set; }
        public decimal? avg_cost_amt_notax { get; set; }
    }
}
