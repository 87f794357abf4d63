namespace EVMETOR.ESHOP5.Domain.Vip.Contract
{
    /// <summary>
    /// Values of the member scope condition (IsVipOnly) of the member reports.
    /// </summary>
    public static class VipConst
    {
        /// <summary>会员通用: members of every branch count.</summary>
        public const string VipType_Common = "0";

        /// <summary>会员仅限本单位: only the branch's own members count.</summary>
        public const string VipType_UnitHead = "1";
    }
}
