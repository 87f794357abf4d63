using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员消费赠分明细表返回结果
    /// </summary>
    public class RptVipScoreInOutDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店ID
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 门店类型
        /// </summary>
        public string tradeTypeName { get; set; }
        /// <summary>
        /// 会员消费金额
        /// </summary>
        public decimal? accHYXFJE { get; set; }
        /// <summary>
        /// 会员赠送积分
        /// </summary>
        public decimal? accHYJF { get; set; }
        /// <summary>
        /// 积分兑换奖励
        /// </summary>
        public decimal? accJFJL { get; set; }
        /// <summary>
        /// 积分兑换消耗
        /// </summary>
        public decimal? accJFDH { get; set; }
        /// <summary>
        /// 积分赠送返券
        /// </summary>
        public decimal? accJFFK { get; set; }
        /// <summary>
        /// 积分调整补差
        /// </summary>
        public decimal? accJFCE { get; set; }
    }
}
