namespace EVMETOR.ESHOP5.Application.eShopAPI {
    /// <summary>
    /// SALE is zero, so an unset sell way reads as a sale.
    /// </summary>
    public enum PosSellWay :int{
        /// <summary>
        /// 销售
        /// </summary>
        SALE = 0,
        /// <summary>
        /// 退货
        /// </summary>
        RETURN = 1,
        /// <summary>
        /// 赠品
        /// </summary>
        GIFT = 2,
        /// <summary>
        /// 充储
        /// </summary>
        SAVING = 3,
        /// <summary>
        /// 退充储
        /// </summary>
        SAVINGRETURN = 4,
        /// <summary>
        /// 计次卡商品
        /// </summary>
        TIMECARDSAVING = 5,
    }

    /// <summary>
    /// Only Pay marks a payment. Round and Change mark change lines, so keep them apart when
    /// totalling.
    /// </summary>
    public enum PosPayFlag:int {
        /// <summary>
        /// 付款
        /// </summary>
        Pay = 0,
        /// <summary>
        /// 四舍五入找零
        /// </summary>
        Round = 1,
        /// <summary>
        /// 扫信用卡找零
        /// </summary>
        Change = 2
    }
}
