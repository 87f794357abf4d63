/*
 * Holds one row of the item sales summary; its property names match the column aliases produced by
 * the report query, and its figures are nullable decimals.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Each instance is one item, or one item at one tax rate when that rate varies.
    /// </summary>
    public class RptSaleSummaryItemDTO : BaseReportDTO, IKBDTO
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? so_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? so_amt { get; set; }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? avg_cost_amt { get; set; }
        /// <summary>
        /// 毛利金额
        /// </summary>
        public decimal? avg_profit_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? avg_rate { get; set; }
        /// <summary>
        /// 不含税销售额
        /// </summary>
        public decimal? not_tax_amt { get; set; }
        /// <summary>
        /// 不含税成本额
        /// </summary>
        public decimal? not_tax_cost_amt { get; set; }

        /// <summary>
        /// Sum of kb_amt2, which the query also adds into the profit figure.
        /// </summary>
        public decimal? kb_sale_amt { get; set; }

        /// <summary>
        /// The row's sale tax if set, else the item's; it is part of the grouping key.
        /// </summary>
        public decimal? sale_tax { get; set; }
        public string item_subno { get; set; }

        public decimal? sale_price { get; set; }
        /// <summary>
        /// Codes 1 to 6 hold names looked up from the S1 to S6 base codes and are null when no name
        /// matches.
        /// </summary>
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        /// <summary>
        /// Codes 7 to 9 carry the item's raw values.
        /// </summary>
        public string pro_code7 { get; set; }
        public string pro_code8 { get; set; }
        public string pro_code9 { get; set; }
    }
}
