using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售情况日报表(分门店)DTO
    /// </summary>
    public class RptSaleStatusDailyDTO : BaseReportDTO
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
        /// 日期
        /// </summary>
        public string oper_date { get; set; }
        /// <summary>
        /// 采购金额
        /// </summary>
        public decimal? pi_amt { get; set; }
        /// <summary>
        /// 采供退金额
        /// </summary>
        public decimal? ro_amt { get; set; }
        /// <summary>
        /// 批发金额
        /// </summary>
        public decimal? so_amt { get; set; }
        /// <summary>
        /// 批销退金额
        /// </summary>
        public decimal? ri_amt { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? pos_amt { get; set; }
        /// <summary>
        /// 销售合计
        /// </summary>
        public decimal? sale_sum { get; set; }
        /// <summary>
        /// 交易笔数
        /// </summary>
        public int? pos_sumsheet { get; set; }
        /// <summary>
        /// 平均客单价
        /// </summary>
        public decimal? avg_price { get; set; }
        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? avg_profit_amt { get; set; }
    }
}
