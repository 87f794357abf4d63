/*
 * Holds one row of the promotion plan report as flat, settable properties: the plan's number,
 * status, name and description, the rule applied, the plan's date and time window, the item with
 * its class and brand codes beside their names, and the rate, amount, quantity, price and purchase
 * figures. The dates and numbers are nullable, so a row can leave any of them unset.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// One flow row of an approved promotion plan (t_rm_plan_flow) with its rule, class, brand and
    /// item names; plan_price is the special price of the item rules (PEI, PGI, PQI, PSI, PVI).
    /// </summary>
    public class RptPromotionPlanQueryDTO : BaseReportDTO
    {
        public string plan_no { get; set; }
        public string approve_flag { get; set; }
        public string plan_name { get; set; }
        public string plan_desc { get; set; }
        public string rule_describe { get; set; }
        public string rule_no { get; set; }
        /// <summary>
        /// The plan's dates (begin_date, end_date) and its times (begin_time, end_time) are kept as
        /// separate nullable fields.
        /// </summary>
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
        public string week { get; set; }
        public DateTime? begin_time { get; set; }
        public DateTime? end_time { get; set; }
        public decimal? group_no { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_size { get; set; }
        public decimal? rate { get; set; }
        public decimal? ex_amt { get; set; }
        public decimal? amt { get; set; }
        public decimal? qty { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? price { get; set; }
        public string limit { get; set; }
        public string limit_vip { get; set; }
        public decimal? plan_price { get; set; }
        public decimal? purchase_spec { get; set; }
        public string product_area { get; set; }
    }
}
