namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row of the brand summary. The first four properties match the column aliases the report
    /// query selects.
    /// </summary>
    public class RptVipSaleQueryBrandDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 商品品牌编码
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 商品品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
    }
}
