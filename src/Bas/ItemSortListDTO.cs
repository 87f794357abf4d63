using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// A listed row, and the input to Save, which writes back only item_order, matched by item_no.
    /// </summary>
    public class ItemSortListDTO : BaseEntityDTO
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
