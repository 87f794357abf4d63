/*
 * Holds one result row of the fresh-item stock-movement report for a branch and a middle item
 * class. Each get/set property is named after a column alias of the report's query. The text
 * columns name the branch, its branch class and the item class. The nullable decimals carry the
 * quantities, amounts and rates, so a NULL column stays null instead of becoming zero.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One branch and middle item class of the fresh-item stock-movement report: the column aliases of its query.
    /// </summary>
    public class RptFreshItemJXCAnalysisClassMDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO, IKBDTO
    {
        /// <summary>
        /// With item_clsno this identifies a row, so renaming either property breaks its match with
        /// the query alias.
        /// </summary>
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string branch_clsno { get; set; }

        public string branch_clsname { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        /// <summary>
        /// From here on every value is decimal?, so in C# adding two of them gives null when either
        /// is null; apply a default such as ?? 0 before summing for totals.
        /// </summary>
        public decimal? init_qty { get; set; }

        public decimal? init_amt { get; set; }

        public decimal? init_amt2 { get; set; }

        public decimal? avg_cost_amt { get; set; }

        public decimal? avg_profit_amt { get; set; }

        public decimal? pi_qty { get; set; }

        public decimal? pi_amt { get; set; }

        public decimal? so_qty { get; set; }

        public decimal? so_amt { get; set; }

        public decimal? mi_qty { get; set; }

        public decimal? mi_amt { get; set; }

        public decimal? mo_qty { get; set; }

        public decimal? mo_amt { get; set; }

        public decimal? pos_qty { get; set; }

        public decimal? pos_amt { get; set; }

        public decimal? pos_ret_qty { get; set; }

        public decimal? pos_ret_amt { get; set; }

        public decimal? pos_send_qty { get; set; }

        public decimal? pos_send_amt { get; set; }

        public decimal? oo_qty { get; set; }

        public decimal? oo_amt { get; set; }

        public decimal? settle_qty { get; set; }

        public decimal? settle_amt { get; set; }

        public decimal? settle_amt2 { get; set; }

        public decimal? cost_change_amt { get; set; }

        public decimal? compute_settle_amt { get; set; }

        public decimal? nosettle_amt { get; set; }

        public decimal? pi_amt_notax { get; set; }

        public decimal? sale_total { get; set; }

        public decimal? cost_sum { get; set; }

        public decimal? kb_sale_amt { get; set; }

        public decimal? profit_per { get; set; }

        public decimal? jo_rate { get; set; }

        public decimal? rate { get; set; }
    }
}

