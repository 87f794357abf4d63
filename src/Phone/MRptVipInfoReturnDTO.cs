namespace EVMETOR.ESHOP5.Application.Phone
{
    using Core;

    /// <summary>
    /// Report row for one member card. The amounts and the coupon count are nullable, so a missing
    /// value comes back as null rather than zero.
    /// </summary>
    public class MRptVipInfoReturnDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        public string card_no { get; set; }

        /// <summary>
        /// 会员名
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 储值余额
        /// </summary>
        public decimal? residual_amt { get; set; }

        /// <summary>
        /// 积分余额
        /// </summary>
        public decimal? acc_num { get; set; }

        /// <summary>
        /// 优惠券
        /// </summary>
        public int? giftcert_count { get; set; }
    }
}
