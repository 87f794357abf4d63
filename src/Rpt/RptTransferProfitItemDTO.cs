namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 调拨毛利统计表(商品明细)
    /// </summary>
    public class RptTransferProfitItemDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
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
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 实际成本
        /// </summary>
        public decimal? source_amt { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 销售毛利
        /// </summary>
        public decimal? profit_amt { get; set; }
    }
}
