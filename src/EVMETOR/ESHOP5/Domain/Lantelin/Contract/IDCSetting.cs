namespace EVMETOR.ESHOP5.Domain.Lantelin.Contract
{
    /// <summary>
    /// 盘点单参数: switches that are on when their system setting is "1"; a missing setting reads as off.
    /// </summary>
    public interface IDCSetting
    {
        /// <summary>同一商品允许重复录入 (dc_repeat_item_allowed)</summary>
        bool DCRepeatItemAllowed();
    }
}
