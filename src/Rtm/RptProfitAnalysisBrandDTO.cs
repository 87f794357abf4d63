using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 结果DTO
    /// </summary>
    public class RptProfitAnalysisBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// 营业分类编码
        /// </summary>
        public string branch_clsno { get; set; }
        /// <summary>
        /// 营业分类名称
        /// </summary>
        public string branch_clsname { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 经营方式：购销=A 联营=C 扣率代销=F 其他为代销
        /// </summary>
        public string sale_way { get; set; }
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
        public decimal? profit_rate { get; set; }

        /// <summary>
        /// Sales after removing purchase tax, rounded to 4 decimals per daysum row before summing.
        /// Net sales are divided by 1 + rate, or halved when no positive rate exists. Property
        /// names must match the SQL column aliases, including sale_way, which carries the Chinese
        /// label text.
        /// </summary>
        public decimal? not_tax_amt { get; set; }
        /// <summary>
        /// 库存成本
        /// </summary>
        public decimal? stock_amt { get; set; }
    }
}
