/*
 * Holds one branch-day row of the gross-profit report, with names the same as that query's column
 * aliases.
 */
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDaySumAndGrossProfitAnalysisProfitDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_date { get; set; }

        /// <summary>
        /// Overall figures, retail plus wholesale: sales, cost, profit and profit over sales.
        /// </summary>
        public decimal? total_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? avg_profit_amt { get; set; }
        public decimal? avg_rate { get; set; }

        /// <summary>
        /// Retail (pos) figures, net of returns.
        /// </summary>
        public decimal? sale_amt { get; set; }
        public decimal? sale_cost { get; set; }
        public decimal? sale_profit { get; set; }
        public decimal? sale_rate { get; set; }

        /// <summary>
        /// Wholesale (so) figures; the rates here are fractions, and 0 when sales are 0.
        /// </summary>
        public decimal? so_amt { get; set; }
        public decimal? so_cost { get; set; }
        public decimal? so_profit { get; set; }
        public decimal? so_rate { get; set; }
    }
}
