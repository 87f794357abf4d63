namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// OO单参数: switches that are on when their system setting is "1"; a missing setting reads as off.
    /// </summary>
    public interface IOOSetting
    {
        /// <summary>必须录入原因 (oo_reason_must)</summary>
        bool ReasonMust();
    }
}
