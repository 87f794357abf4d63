namespace EVMETOR.ESHOP5.Application.Vip.BabyMarketingPlan
{
    /// <summary>
    /// Values of approve_flag of a baby-stage marketing plan (t_vip_bs_plan_master): the scheduled
    /// coupon job takes the plans with approve_flag 1.
    /// </summary>
    public static class approve_flag
    {
        public const string NotApproved = "0";
        public const string Approved = "1";
        public const string Stopped = "2";
    }
}
