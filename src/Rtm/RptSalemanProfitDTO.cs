namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row of the salesperson profit report, per branch and salesperson.
    /// </summary>
    public class RptSalemanProfitDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 机构编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 导购员编码
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 导购员名称
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 销售毛利
        /// </summary>
        public decimal? sale_profit { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? avg_pre
        {
            get
            {
                // A zero amount gives 0 instead of a division error. A null amount or profit
                // yields null. Profit 25 on amount 100 gives 0.25, a ratio rather than a
                // percentage.
                return sale_amt == 0 ? 0 : sale_profit / sale_amt;
            }
        }
    }
}
