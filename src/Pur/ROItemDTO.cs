using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// An item offered to a return sheet (RO) or the return guide: the item with its class, brand,
    /// main supplier and sale price, and its item type for the pickers' type filter.
    /// </summary>
    public class ROItemDTO : BaseItemDTO
    {
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string main_supcust { get; set; }
        public string sup_name { get; set; }
        public string box_conn_qty { get; set; }
        public int? package_ratio { get; set; }
        public decimal? sale_price { get; set; }
        /// <summary>商品类型 (combine_sta)</summary>
        public string type { get; set; }
        /// <summary>商品类型, as the return guide names it</summary>
        public string ItemNoType { get; set; }
        /// <summary>大包装商品 (item type 7)</summary>
        public bool IsBigPackageItem { get; set; }
    }
}
