using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// VIP预存余额统计表
    /// </summary>
    public class RptVipResidualAmountQueryBranchSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 分店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 剩余金额
        /// </summary>
        public decimal? residual_amt { get; set; }
    }
}
