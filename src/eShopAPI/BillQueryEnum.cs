namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// 网上查询小票的状态
    /// </summary>
    public enum BillQueryStatus : byte
    {       
        /// <summary>
        /// 查询到流水
        /// </summary>
        HasBill = 0,
        /// <summary>
        /// 未找到流水
        /// </summary>
        NoBill = 1,
        /// <summary>
        /// 查询超时
        /// </summary>
        TimeOut = 2,
        /// <summary>
        /// 查询失败
        /// </summary>
        Error = 3
    }



    /// <summary>
    /// 网上查询小票查询限制
    /// </summary>
    public enum BillQueryLimit : int
    {
        /// <summary>
        /// 默认没有限制
        /// </summary>
        Default = 0,
        /// <summary>
        /// 不查询有过退货的小票
        /// </summary>
        NotReturn = 1,
        /// <summary>
        /// 返回已退货的行数
        /// </summary>
        IncluduHasReturnItemCount = 2,
        /// <summary>
        /// 包含支付方式的返回
        /// </summary>
        IncludePayflow = 4
    }
}
