namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// Kind of a PLUS-membership gift row (t_rm_vip_plus_gift_set.plan_type): given on joining, or every month.
    /// </summary>
    public enum PlusPlanType : int
    {
        /// <summary>
        /// 新开通赠送
        /// </summary>
        New = 1,
        /// <summary>
        /// 每月固定赠送
        /// </summary>
        Static = 2
    }

    /// <summary>
    /// What a PLUS-membership gift row gives (t_rm_vip_plus_gift_set.gift_type): one coupon, or a coupon bag.
    /// </summary>
    public enum PlanGiftType : int
    {
        /// <summary>
        /// 券
        /// </summary>
        Cert = 1,
        /// <summary>
        /// 券包
        /// </summary>
        CertBag = 2
    }
}
