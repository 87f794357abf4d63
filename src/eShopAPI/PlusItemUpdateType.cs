namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// Starts at 1, so a default zero value matches no update type.
    /// </summary>
    public enum PlusItemUpdateType:int
    {
        /// <summary>
        /// 计划审核
        /// </summary>
        PlanApprove=1,
        /// <summary>
        /// 计划终止
        /// </summary>
        PlanStop = 2,
        /// <summary>
        /// 明细终止
        /// </summary>
        ItemStop =3
    }
}
