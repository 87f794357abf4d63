using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row per item class. Property names match the column aliases of the query in
    /// RptSaleSummaryClassAppService.
    /// </summary>
    public class RptSaleSummaryClassDTO : BaseReportDTO, IKBDTO
    {
        /// <summary>
        /// 分类编码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 分类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? so_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? so_amt { get; set; }
        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal? avg_cost_amt { get; set; }
        /// <summary>
        /// 销售毛利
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
        /// Each row's avg_cost_amt divided by one plus its purchase tax rate.
        /// </summary>
        public decimal? not_tax_cost_amt { get; set; }
        /// <summary>
        /// Sum of kb_amt2. The same amount is also added into avg_profit_amt and avg_rate.
        /// </summary>
        public decimal? kb_sale_amt { get; set; }
    }
}
