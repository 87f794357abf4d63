using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// The service fills only item_no and item_name, so item_clsno and item_order keep their
    /// defaults.
    /// </summary>
    public class ItemSortDTO : BaseEntityDTO
    {
        /// <summary>
        /// 销售商品号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 销售商品名
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 销售品类号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 排序号
        /// </summary>
        public int item_order { get; set; }
    }
}
