using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row per branch and oper_date. Property names match the query's column aliases.
    /// </summary>
    public class RptSaleSummaryDateProfitDTO : BaseReportDTO, IKBDTO
    {
        /// <summary>
        /// 地点
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 地点名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        public string oper_date { get; set; }
        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? so_amt { get; set; }
        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal? avg_cost_amt { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? pos_amt { get; set; }
        /// <summary>
        /// 批发金额
        /// </summary>
        public decimal? pf_amt { get; set; }
        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? avg_profit_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? avg_rate { get; set; }
        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }
        /// <summary>
        /// Built from net quantity times cost_price, divided by one plus the purchase tax rate.
        /// </summary>
        public decimal? not_tax_cost_amt { get; set; }
        /// <summary>
        /// Sum of kb_amt2. The same amount is already included in avg_profit_amt.
        /// </summary>
        public decimal? kb_sale_amt { get; set; }
    }
}
