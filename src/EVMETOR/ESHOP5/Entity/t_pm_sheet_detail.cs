/*
 * Describes a pm sheet line adding to BaseBusinessDetail order, send, real, calc and large
 * quantities, incoming_num and come_num. It also holds prices (orgi, sale, valid, price1, price2,
 * ref_pri, balance_price), cost_money, sub_amt, tax and profit, com and package ratios. Item text
 * fields (item_name, item_barcode, img_name, licence_info), four date slots and twenty numbered
 * num columns complete it. All numbers and dates are nullable.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_pm_sheet_detail : BaseBusinessDetail
    {
        public decimal? adjust_num2 { get; set; }
        public decimal? balance_price { get; set; }
        public decimal? calc_qty { get; set; }
        public decimal? coef_adjust { get; set; }
        public decimal? com_rate { get; set; }
        public decimal? come_num { get; set; }
        public decimal? cost_money { get; set; }
        /// <summary>
        /// The date slots are date1, date2, date7 and date8 only. date3 to date6 do not exist here.
        /// </summary>
        public DateTime? date1 { get; set; }
        public DateTime? date2 { get; set; }
        public DateTime? date7 { get; set; }
        public DateTime? date8 { get; set; }
        public string img_name { get; set; }
        public decimal? incoming_num { get; set; }
        public string item_barcode { get; set; }
        public string item_name { get; set; }
        public decimal? large_qty { get; set; }
        public string licence_info { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// num1 to num20 are declared in string order (num1, num10 to num19, num2, num20, num3 and
        /// on). Declaration order does not matter to the mapping; each property maps by its name.
        /// </summary>
        public decimal? num1 { get; set; }
        public decimal? num10 { get; set; }
        public decimal? num11 { get; set; }
        public decimal? num12 { get; set; }
        public decimal? num13 { get; set; }
        public decimal? num14 { get; set; }
        public decimal? num15 { get; set; }
        public decimal? num16 { get; set; }
        public decimal? num17 { get; set; }
        public decimal? num18 { get; set; }
        public decimal? num19 { get; set; }
        public decimal? num2 { get; set; }
        public decimal? num20 { get; set; }
        public decimal? num3 { get; set; }
        public decimal? num4 { get; set; }
        public decimal? num5 { get; set; }
        public decimal? num6 { get; set; }
        public decimal? num7 { get; set; }
        public decimal? num8 { get; set; }
        public decimal? num9 { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? orgi_price { get; set; }
        /// <summary>
        /// package_ratio, profit_rate and com_rate are stored as given. Nothing in this class
        /// computes them from the quantities or prices.
        /// </summary>
        public decimal? package_ratio { get; set; }
        public decimal? price1 { get; set; }
        public decimal? price2 { get; set; }
        public DateTime? produce_date { get; set; }
        public decimal? profit_rate { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? ref_pri { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? send_qty { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? tax { get; set; }
        public DateTime? valid_date { get; set; }
        public decimal? valid_price { get; set; }
    }
}
