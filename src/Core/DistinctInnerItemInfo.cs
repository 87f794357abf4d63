using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// An item once per item: the columns of InnerItemInfo after its per-barcode (and per-place)
    /// rows are merged, as the item lookups of the sheets list it. An InnerItemInfo row converts
    /// to it implicitly, column by column.
    /// </summary>
    public class DistinctInnerItemInfo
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
        public string stock_type { get; set; }
        public string product_area { get; set; }
        public string try_flag { get; set; }
        public string item_sup_flag { get; set; }
        public string day_clean { get; set; }
        public string box_conn_qty { get; set; }
        public decimal? valid_days { get; set; }
        public int? not_sale_days { get; set; }
        public DateTime? build_date { get; set; }
        public decimal? item_price { get; set; }
        public decimal? purchase_spec { get; set; }
        public decimal? shipment_spec { get; set; }
        public decimal? purchase_tax { get; set; }
        public decimal? sale_tax { get; set; }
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
        public string item_no_type
        {
            get { return combine_sta; }
            set { combine_sta = value; }
        }

        public string item_clsname { get; set; }

        /// <summary>A discount carried with the item while a line is built (促销折扣).</summary>
        public decimal? num1 { get; set; }

        /// <summary>Cost price, cost and sale amounts of the item as a line would carry them.</summary>
        public decimal? cost_price { get; set; }
        public decimal? cost_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public int? package_ratio { get; set; }
        public string item_englishname { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string pro_code7 { get; set; }
        public string pro_code8 { get; set; }
        public string pro_code9 { get; set; }

        /// <summary>The item's barcode (item_barcode under the name the price sheets use).</summary>
        public string barcode
        {
            get { return item_barcode; }
            set { item_barcode = value; }
        }

        /// <summary>The item's barcode (item_barcode) under the name the standing-order lookup reads.</summary>
        public string BarCode
        {
            get { return item_barcode; }
        }

        /// <summary>The item number (item_no under the name the special-price sheets use).</summary>
        public string ItemNo
        {
            get { return item_no; }
            set { item_no = value; }
        }

        /// <summary>The stock counted on the check sheet in progress.</summary>
        public decimal? cr_stock_qty { get; set; }

        /// <summary>The item's PLU code (item_no under the name the in/out sheet's exact match uses).</summary>
        public string plu_no
        {
            get { return item_no; }
            set { item_no = value; }
        }

        public static implicit operator DistinctInnerItemInfo(InnerItemInfo item)
        {
            return item == null ? null : PropertyAccess.Copy(item, new DistinctInnerItemInfo());
        }
    }

    /// <summary>
    /// Two item rows are the same item when their item numbers are equal; Distinct then keeps the
    /// first row of each item.
    /// </summary>
    public class InnerItemInfoComparer : IEqualityComparer<DistinctInnerItemInfo>
    {
        public bool Equals(DistinctInnerItemInfo x, DistinctInnerItemInfo y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return string.Equals(x.item_no, y.item_no, StringComparison.Ordinal);
        }

        public int GetHashCode(DistinctInnerItemInfo obj)
        {
            return obj == null || obj.item_no == null ? 0 : obj.item_no.GetHashCode();
        }
    }
}
