namespace EVMETOR.ESHOP5.Domain.Fim.Contract
{
    /// <summary>
    /// 联营结算参数: switches that are on when their system setting is "1"; a missing setting reads as off.
    /// </summary>
    public interface ILYSetting
    {
        /// <summary>按单据汇总结算 (bill_summary_mode)</summary>
        bool BillSummaryMode();
    }
}
