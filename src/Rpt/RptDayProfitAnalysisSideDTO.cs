/*
 * Holds one row of the side daily gross-profit report, with property names the same as the query's
 * column aliases.
 */
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDayProfitAnalysisSideDTO: BaseReportDTO,IKBDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_date { get; set; }
        public string item_sup_flag { get; set; }
        /// <summary>
        /// Quantities, amounts and the ratio are nullable decimals; avg_percent is a fraction, for
        /// example 0.25 rather than 25.
        /// </summary>
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 成本额
        /// </summary>
        public decimal? avg_cost_amt { get; set; }
        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? avg_profit_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? avg_percent { get; set; }

        /// <summary>
        /// 扣点销售额
        /// </summary>
        public decimal? kb_sale_amt { get; set; }

    }
}
