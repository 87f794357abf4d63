using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// An item offered to a purchase order (the item pickers' rows for sheet type PO): the item
    /// with its class, brand, main supplier and sale price at the branch.
    /// </summary>
    public class POItemDTO : BaseItemDTO
    {
        public string item_clsno { get; set; }
        public string item_brand { get; set; }
        public string main_supcust { get; set; }
        public decimal? sale_price { get; set; }
        public string item_clsname { get; set; }
        public string item_brandname { get; set; }
        public string item_englishname { get; set; }
        public string product_area { get; set; }
        public int? package_ratio { get; set; }
        /// <summary>商品性质 (item type), matched against the picker's item-type filter</summary>
        public string item_nature { get; set; }
    }
}
