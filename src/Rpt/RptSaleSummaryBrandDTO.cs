using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row of the sales summary per brand. Amounts are nullable, so a value absent from the
    /// result stays null rather than reading as zero.
    /// </summary>
    public class RptSaleSummaryBrandDTO : BaseReportDTO, IKBDTO
    {
        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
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
        /// 销售占比
        /// </summary>
        public decimal? sale_rate { get; set; }
        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }
        public decimal? not_tax_cost_amt { get; set; }
        public decimal? kb_sale_amt { get; set; }
    }
}
