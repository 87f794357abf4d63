using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Bas.Contract
{
    /// <summary>
    /// Items (t_bd_item_info).
    /// </summary>
    public interface IItemInfoService
    {
        /// <summary>
        /// The item with this number, or null.
        /// </summary>
        t_bd_item_info GetItemInfoById(string itemNo);

        /// <summary>
        /// Whether the item exists and may be used (status is not "0", 禁止使用).
        /// </summary>
        bool IsExisits(string itemNo);
    }
}
