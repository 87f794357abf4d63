/*
 * Holds one supplier's row of the sales summary by supplier as get/set properties named after the
 * query aliases. Beside the supplier it carries the supplier class and nullable quantity, amount,
 * cost, profit and rate figures.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One supplier of the sales summary by supplier: the column aliases of its query.
    /// </summary>
    public class RptSaleSummarySupDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO, IKBDTO
    {
        /// <summary>
        /// The supplier number that keys each row.
        /// </summary>
        public string main_sup { get; set; }

        public string sup_name { get; set; }

        public string supcust_clsno { get; set; }

        public string supcust_clsname { get; set; }

        public decimal? so_qty { get; set; }

        public decimal? so_amt { get; set; }

        public decimal? pi_qty { get; set; }

        public decimal? pi_amt { get; set; }

        public decimal? avg_cost_amt { get; set; }

        public decimal? avg_profit_amt { get; set; }

        public decimal? avg_rate { get; set; }

        public decimal? not_tax_amt { get; set; }

        public decimal? not_tax_cost_amt { get; set; }

        public decimal? kb_sale_amt { get; set; }
    }
}

