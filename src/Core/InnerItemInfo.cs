using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// An item as the sheets pick it for a branch (BaseAppService.GetAllQueryableItems): the item
    /// master, its prices at the branch (the branch price where there is one, else the item's),
    /// its stock and average cost there, one of its barcodes and, with places, its place there.
    /// An item with several barcodes (or places) gives one row each.
    /// </summary>
    public class InnerItemInfo
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        public string item_rem { get; set; }
        public string item_supcust { get; set; }
        public string item_clsno { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string main_supcust { get; set; }
        public string item_stock { get; set; }
        public string combine_sta { get; set; }
        public string sale_flag { get; set; }
        public string status { get; set; }

        /// <summary>The item's state as the pick filters name it (filterItemNoType): its status.</summary>
        public string ItemNoType
        {
            get { return status; }
        }
        public string stock_type { get; set; }
        public string product_area { get; set; }
        public string try_flag { get; set; }
        public string item_sup_flag { get; set; }
        public string day_clean { get; set; }
        public string box_conn_qty { get; set; }
        public decimal? valid_days { get; set; }
        public int? not_sale_days { get; set; }
        public DateTime? build_date { get; set; }

        /// <summary>The item's own purchase price (t_bd_item_info.price).</summary>
        public decimal? item_price { get; set; }
        public decimal? purchase_spec { get; set; }
        public decimal? shipment_spec { get; set; }
        public decimal? purchase_tax { get; set; }
        public decimal? sale_tax { get; set; }

        /// <summary>The branch whose prices and stock the row holds.</summary>
        public string branch_no { get; set; }
        public string branch_price { get; set; }
        public decimal? price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? vip_price2 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? vip_price5 { get; set; }
        public decimal? base_price { get; set; }
        public decimal? base_price1 { get; set; }
        public decimal? base_price2 { get; set; }
        public decimal? base_price3 { get; set; }
        public decimal? base_price4 { get; set; }
        public decimal? base_price5 { get; set; }
        public decimal? base_price6 { get; set; }
        public decimal? base_price7 { get; set; }
        public decimal? base_price8 { get; set; }

        public decimal? stock_qty { get; set; }
        public decimal? avg_cost { get; set; }

        public string item_barcode { get; set; }
        public string place_no { get; set; }
        public string place_name { get; set; }

        /// <summary>sale_flag of a retired item (淘汰).</summary>
        public const string SaleFlag_deleted = "2";

        /// <summary>The main supplier (main_supcust) under the name the purchase lookups read.</summary>
        public string main_supper
        {
            get { return main_supcust; }
            set { main_supcust = value; }
        }

        /// <summary>The main supplier (main_supcust) under the name the standing-order lookup reads.</summary>
        public string SupplyNo
        {
            get { return main_supcust; }
        }

        /// <summary>The item type (combine_sta) under the name the purchase lookups read.</summary>
        public string item_style
        {
            get { return combine_sta; }
            set { combine_sta = value; }
        }

        /// <summary>The item type (combine_sta) as the item-type filters (filterItemNoType) compare it.</summary>
        public string item_no_type
        {
            get { return combine_sta; }
            set { combine_sta = value; }
        }

        public string item_clsname { get; set; }

        /// <summary>A discount carried with the item while a line is built (促销折扣).</summary>
        public decimal? num1 { get; set; }

        /// <summary>The supplier of the branch price (else the main supplier) and its name.</summary>
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public int? package_ratio { get; set; }
        public string item_englishname { get; set; }

        /// <summary>The item's own codes (pro_code1..9); CompleteProCodeName turns them into their names (t_bd_base_code S1..S9).</summary>
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string pro_code7 { get; set; }
        public string pro_code8 { get; set; }
        public string pro_code9 { get; set; }

        /// <summary>The stock counted on the check sheet in progress (盘点单库存).</summary>
        public decimal? cr_stock_qty { get; set; }

        /// <summary>The item type (combine_sta) as the count sheet's item-type filter reads it.</summary>
        public string item_feature
        {
            get { return combine_sta; }
            set { combine_sta = value; }
        }
    }
}
