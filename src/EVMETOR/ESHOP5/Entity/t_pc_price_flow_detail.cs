/*
 * Describes a price change line adding paired old_ and new_ values for every price slot to
 * BaseBusinessDetail. It also holds promotion terms (buy_qty, limited_qty, discount, dec_rate,
 * group_no), a validity window and stock and amount figures. Every value is nullable, so any slot
 * can be absent while its partner is set.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_pc_price_flow_detail : BaseBusinessDetail
    {
        /// <summary>
        /// start_date and end_date give the date range, while begin_time and end_time are separate
        /// nullable columns. week is a string whose format nothing here defines.
        /// </summary>
        public DateTime? begin_time { get; set; }
        public decimal? buy_qty { get; set; }
        public decimal? dec_rate { get; set; }
        public decimal? discount { get; set; }
        public DateTime? end_date { get; set; }
        public DateTime? end_time { get; set; }
        public string group_no { get; set; }
        public decimal? limited_qty { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// The eight new_base columns pair with old_base1 to old_base8 below, suffix for suffix.
        /// </summary>
        public decimal? new_base1 { get; set; }
        public decimal? new_base2 { get; set; }
        public decimal? new_base3 { get; set; }
        public decimal? new_base4 { get; set; }
        public decimal? new_base5 { get; set; }
        public decimal? new_base6 { get; set; }
        public decimal? new_base7 { get; set; }
        public decimal? new_base8 { get; set; }
        /// <summary>
        /// new_lyrate pairs with old_lyrate.
        /// </summary>
        public decimal? new_lyrate { get; set; }
        /// <summary>
        /// new_price and new_price1 to new_price6 pair with old_price and old_price1 to old_price6,
        /// seven slots on each side. new_vip1 to new_vip5 pair with old_vip1 to old_vip5.
        /// </summary>
        public decimal? new_price { get; set; }
        public decimal? new_price1 { get; set; }
        public decimal? new_price2 { get; set; }
        public decimal? new_price3 { get; set; }
        public decimal? new_price4 { get; set; }
        public decimal? new_price5 { get; set; }
        public decimal? new_price6 { get; set; }
        public decimal? new_vip1 { get; set; }
        public decimal? new_vip2 { get; set; }
        public decimal? new_vip3 { get; set; }
        public decimal? new_vip4 { get; set; }
        public decimal? new_vip5 { get; set; }
        public decimal? old_base1 { get; set; }
        public decimal? old_base2 { get; set; }
        public decimal? old_base3 { get; set; }
        public decimal? old_base4 { get; set; }
        public decimal? old_base5 { get; set; }
        public decimal? old_base6 { get; set; }
        public decimal? old_base7 { get; set; }
        public decimal? old_base8 { get; set; }
        public decimal? old_lyrate { get; set; }
        public decimal? old_price { get; set; }
        public decimal? old_price1 { get; set; }
        public decimal? old_price2 { get; set; }
        public decimal? old_price3 { get; set; }
        public decimal? old_price4 { get; set; }
        public decimal? old_price5 { get; set; }
        public decimal? old_price6 { get; set; }
        public decimal? old_vip1 { get; set; }
        public decimal? old_vip2 { get; set; }
        public decimal? old_vip3 { get; set; }
        public decimal? old_vip4 { get; set; }
        public decimal? old_vip5 { get; set; }
        public string price_type { get; set; }
        public decimal? real_qty { get; set; }
        public DateTime? start_date { get; set; }
        /// <summary>
        /// stock_qty, real_qty and sub_amt are stored columns; nothing in this class derives them
        /// from the price pairs.
        /// </summary>
        public decimal? stock_qty { get; set; }
        public decimal? sub_amt { get; set; }
        public string week { get; set; }
    }
}
