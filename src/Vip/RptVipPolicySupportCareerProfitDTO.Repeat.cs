using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report row keyed by career; sale_money and prof_amt are nullable so a missing amount stays
    /// distinct from zero, unlike num and count.
    /// </summary>
    public class RptVipPolicySupportCareerProfitDTO : BaseReportDTO
    {
        /// <summary>
        /// 职业
        /// </summary>
        public string career { get; set; }
        /// <summary>
        /// 小票数量
        /// </summary>
        public int num { get; set; }

        /// <summary>
        /// 会员数量
        /// </summary>
        public int count { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        ///毛利
        /// </summary>
        public decimal? prof_amt { get; set; }
    }
}
