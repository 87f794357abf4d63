namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// 盘点记录单参数: switches that are on when their system setting is "1"; a missing setting reads as off.
    /// </summary>
    public interface IYPSetting
    {
        /// <summary>同一商品允许重复录入 (yp_repeat_item_allowed)</summary>
        bool RepeatItemAllowed();
    }
}
