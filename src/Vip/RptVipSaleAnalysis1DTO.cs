using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row per branch, read from the temporary table. Counts are decimal? because the source
    /// columns are read as numeric and may be null.
    /// </summary>
    public class RptVipSaleAnalysis1DTO : BaseReportDTO
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 会员
        /// </summary>
        public decimal? vip_qty { get; set; }
        /// <summary>
        /// 流失顾客
        /// </summary>
        public decimal? vip_lost_qty { get; set; }
        /// <summary>
        /// 新增会员
        /// </summary>
        public decimal? vip_add_qty { get; set; }
        /// <summary>
        /// 总次数
        /// </summary>
        public decimal? vip_setci_qty { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public decimal? vip_setamt_qty { get; set; }
        /// <summary>
        /// 全部客户金额
        /// </summary>
        public decimal? sum_amt { get; set; }
        /// <summary>
        /// 会员客户金额
        /// </summary>
        public decimal? vip_amt { get; set; }
        /// <summary>
        /// 金额百分比
        /// </summary>
        public decimal? vip_amt_rate { get; set; }
        /// <summary>
        /// 全部客户单数
        /// </summary>
        public decimal? sum_count { get; set; }
        /// <summary>
        /// 会员客户单数
        /// </summary>
        public decimal? vip_count { get; set; }
        /// <summary>
        /// 单数百分比
        /// </summary>
        public decimal? vip_count_rate { get; set; }


    }
}
