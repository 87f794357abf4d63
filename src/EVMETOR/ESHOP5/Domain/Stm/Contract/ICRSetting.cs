namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// 盘点单参数: switches that are on when their system setting is "1"; a missing setting reads as off.
    /// </summary>
    public interface ICRSetting
    {
        /// <summary>同一商品允许重复录入 (cr_repeat_item_allowed)</summary>
        bool CRRepeatItemAllowed();
    }
}
