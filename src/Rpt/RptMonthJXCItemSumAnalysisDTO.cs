/*
 * Holds one item's row of the monthly stock-movement report summed over branches, as get/set
 * properties named after its query aliases. Compared with RptMonthJXCAnalysisDTO it has no branch
 * columns and no cost_price, pos_price, sale_price, adj_amt or compute_settle_amt. Each column
 * that this report's query gains therefore needs a matching property here.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One item of the monthly stock-movement report summed over branches: the column aliases of its query.
    /// </summary>
    public class RptMonthJXCItemSumAnalysisDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO, IKBDTO
    {
        /// <summary>
        /// There is no branch column, so nothing in a row tells which branches its totals cover.
        /// </summary>
        public string item_no { get; set; }

        public string item_subno { get; set; }

        public string item_name { get; set; }

        public string item_clsno { get; set; }

        public string main_supcust { get; set; }

        public string item_sup_flag { get; set; }

        public string item_stock { get; set; }

        public string oper_date { get; set; }

        /// <summary>
        /// The numeric columns are decimal?, so in C# adding two of them gives null when either is
        /// null; apply a default such as ?? 0 before summing.
        /// </summary>
        public decimal? init_qty { get; set; }

        public decimal? init_amt { get; set; }

        public decimal? init_amt2 { get; set; }

        public decimal? pi_qty { get; set; }

        public decimal? pi_amt { get; set; }

        public decimal? so_qty { get; set; }

        public decimal? so_amt { get; set; }

        public decimal? mi_qty { get; set; }

        public decimal? mi_amt { get; set; }

        public decimal? oo_qty { get; set; }

        public decimal? oo_amt { get; set; }

        public decimal? avg_cost_amt { get; set; }

        public decimal? avg_cost_amt_notax { get; set; }

        public decimal? avg_profit_amt { get; set; }

        public decimal? settle_qty { get; set; }

        public decimal? settle_amt { get; set; }

        public decimal? settle_amt2 { get; set; }

        public decimal? nottax_amt { get; set; }

        public decimal? pi_nottax_amt { get; set; }

        public decimal? diff_cost_amt { get; set; }

        public decimal? mo_qty { get; set; }

        public decimal? mo_amt { get; set; }

        public decimal? pos_qty { get; set; }

        public decimal? pos_amt { get; set; }

        public decimal? cost_change_amt { get; set; }

        public decimal? oo_cost_amt { get; set; }

        public decimal? mo_cost_amt { get; set; }

        public decimal? mi_cost_amt { get; set; }

        public string sup_name { get; set; }

        public string item_clsname { get; set; }

        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }

        public string brand { get; set; }

        public string brandname { get; set; }

        public string item_size { get; set; }

        public string unit_no { get; set; }

        public decimal? kb_sale_amt { get; set; }

        /// <summary>
        /// The by-branch item query fills a column of this name with a profit rate rather than an
        /// amount. Read this report's own query before treating the value as money.
        /// </summary>
        public decimal? profit_amt { get; set; }
    }
}

