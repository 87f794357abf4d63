/*
 * Sheet line deriving from BaseBusinessDetail. This class adds only scalar columns and no
 * navigation properties. The columns fall into quantities (order_qty, require_qty, send_qty,
 * real_qty, large_qty, box_qty, bulk_qty, come_num), prices (orgi_price, sale_price, cost_price,
 * retail_price, retail_net_price, wm_price, wm_net_price, valid_price), amounts and taxes, dates
 * and text codes. Every value type is nullable, so an unset column reads as null, not 0.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_wm_sheet_detail : BaseBusinessDetail
    {
        /// <summary>
        /// No property here is computed. Amounts such as sub_amt, retail_amt and wm_amt are stored
        /// as given and do not follow changes to a price or quantity.
        /// </summary>
        public decimal? avg_amt { get; set; }
        public string bar_type { get; set; }
        public string batch_no { get; set; }
        public decimal? box_qty { get; set; }
        public string brand_no { get; set; }
        public decimal? bulk_qty { get; set; }
        public decimal? come_num { get; set; }
        public string cost_flag { get; set; }
        public decimal? cost_price { get; set; }
        public decimal? discounted_amt { get; set; }
        public string disp_no { get; set; }
        public string ibs_reason { get; set; }
        public decimal? in_tax { get; set; }
        public string item_bar { get; set; }
        public string item_barcode { get; set; }
        public string item_name { get; set; }
        public decimal? large_qty { get; set; }
        /// <summary>
        /// line_no is a string, so ordering by it is textual, and "10" sorts before "9".
        /// </summary>
        public string line_no { get; set; }
        public DateTime? make_int_date { get; set; }
        public string memo { get; set; }
        public string memo1 { get; set; }
        public string memo2 { get; set; }
        public decimal? net_tax_rate { get; set; }
        public decimal? num1 { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? orgi_price { get; set; }
        public decimal? out_tax { get; set; }
        /// <summary>
        /// overdue_int_date is a date, while overdue_int_date_d, _m and _V beside it are strings,
        /// and this class does not convert between them.
        /// </summary>
        public DateTime? overdue_int_date { get; set; }
        public string overdue_int_date_d { get; set; }
        public string overdue_int_date_m { get; set; }
        public string overdue_int_date_V { get; set; }
        public decimal? package_ratio { get; set; }
        public string price_flag { get; set; }
        public DateTime? produce_date { get; set; }
        public decimal? profit_per { get; set; }
        public decimal? real_qty { get; set; }
        public string reason_code { get; set; }
        public decimal? require_qty { get; set; }
        public decimal? retail_amt { get; set; }
        public decimal? retail_net_amt { get; set; }
        public decimal? retail_net_price { get; set; }
        public decimal? retail_price { get; set; }
        public decimal? retail_tax { get; set; }
        public decimal? retail_tax_rate { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? send_qty { get; set; }
        public string sheet_type { get; set; }
        public string shelf_loc { get; set; }
        public string status { get; set; }
        public decimal? store_cost { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? tax { get; set; }
        public string tax_no { get; set; }
        public string trans_no { get; set; }
        public string unit { get; set; }
        public DateTime? valid_date { get; set; }
        public decimal? valid_price { get; set; }
        public string vat_no { get; set; }
        public decimal? wm_amt { get; set; }
        public decimal? wm_cost { get; set; }
        public decimal? wm_net_amt { get; set; }
        public decimal? wm_net_cost { get; set; }
        public decimal? wm_net_price { get; set; }
        public decimal? wm_price { get; set; }
        public decimal? wm_tax_rate { get; set; }
    }
}
