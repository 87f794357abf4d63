namespace EVMETOR.ESHOP5.Application.eShopAPI
{
      /// <summary>
    /// 广告投放状态
    /// </summary>
    public enum AdPlanPutOnStatus : byte
    {
        /// <summary>
        /// 未到投放时间
        /// </summary>
        NotArrive = 0,
        /// <summary>
        /// 到投放时间
        /// </summary>
        Arrive = 1,
        /// <summary>
        /// 已投放
        /// </summary>
        PutOn = 2,
        /// <summary>
        /// 取消投放
        /// </summary>
        Cancel = 3
    }

    /// <summary>
    /// 广告投放结果上报
    /// </summary>
    public enum AdPlanPutOnResultType:byte
    {
        /// <summary>
        /// 状态上报
        /// </summary>
        StatusReport = 0,
        /// <summary>
        /// 统计上报
        /// </summary>
        StatisticsReport = 1,
    }
}
