using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// An item offered to a purchase sheet (PI) when it is scanned, typed or picked: the item with its
    /// class, brand, prices at the branch, the sale value of the quantity and whether it is a fresh
    /// (weighed) item.
    /// </summary>
    public class PIItemDTO : BaseItemDTO
    {
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string main_supcust { get; set; }
        public string sup_name { get; set; }
        public string box_conn_qty { get; set; }
        public string product_area { get; set; }
        public int? package_ratio { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? vip_price { get; set; }
        /// <summary>未税收入额</summary>
        public decimal? untaxed_income { get; set; }
        /// <summary>差价 (零售金额 - 采购金额)</summary>
        public decimal? difference_price { get; set; }
        /// <summary>生鲜称重商品</summary>
        public bool is_fresh_item { get; set; }
        /// <summary>商品类型 (combine_sta), matched against the picker's item-type filter</summary>
        public string item_type_code { get; set; }
        /// <summary>1 when the item may come from any supplier, else only from supply_no</summary>
        public int? supply_flag { get; set; }
    }
}
