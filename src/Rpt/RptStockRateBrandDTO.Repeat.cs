using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 品牌库存周转率报表DTO
    /// </summary>
    public class RptStockRateBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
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
        /// 库存周转天数
        /// </summary>
        public decimal? c_zj_stock { get; set; }

        /// <summary>
        /// 总库存数量
        /// </summary>
        public decimal? in_qty { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 库存周转率
        /// </summary>
        public decimal? c_velocity { get; set; }

        /// <summary>
        /// 平均库存金额
        /// </summary>
        public decimal? c_avg_amt { get; set; }

        /// <summary>
        /// 平均销售金额
        /// </summary>
        public decimal? c_sale_avgamt { get; set; }

        /// <summary>
        /// 品牌周转率
        /// </summary>
        public decimal? c_zj { get; set; }

        /// <summary>
        /// 本月销售成本金额
        /// </summary>
        public decimal? cost_amt { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
    }
}
