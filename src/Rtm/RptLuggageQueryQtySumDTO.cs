namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// （寄存/取货数量汇总报表）
    /// </summary>
    public class RptLuggageQueryQtySumDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        ///  店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        ///  店名
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        ///  寄存
        /// </summary>
        public decimal? deposit_qty { get; set; }
        /// <summary>
        ///  取货
        /// </summary>
        public decimal? pickup_qty { get; set; }
        /// <summary>
        ///  存取差
        /// </summary>
        public decimal? depi_qty { get; set; }
        /// <summary>
        ///  寄存金额
        /// </summary>
        public decimal? deposit_price { get; set; }
        /// <summary>
        ///  寄存成本金额
        /// </summary>
        public decimal? depositcost_price { get; set; }
        /// <summary>
        ///  取货金额
        /// </summary>
        public decimal? pickup_price { get; set; }
        /// <summary>
        ///  取货成本金额
        /// </summary>
        public decimal? pickupcost_price { get; set; }
        /// <summary>
        ///  存取金额差
        /// </summary>
        public decimal? depi_price { get; set; }
        /// <summary>
        ///  存取成本金额差
        /// </summary>
        public decimal? depicost_price { get; set; }
    }
}
