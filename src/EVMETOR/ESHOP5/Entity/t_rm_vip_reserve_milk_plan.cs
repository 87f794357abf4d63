/*
 * Maps one plan per database-generated int id. Each plan links a card, item and branch with
 * delivery schedule settings and quantity and price totals.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_reserve_milk_plan
    {
        /// <summary>
        /// The database assigns id on insert. The int plan_id in t_rm_vip_delivery_time and
        /// t_rm_vip_notdelivery_week has the same type, though no relation is declared here.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public DateTime? begin_date { get; set; }
        public string branch_no { get; set; }
        public string card_id { get; set; }
        public int? continuity_delivery_days { get; set; }
        public int? delivery_days { get; set; }
        public decimal? delivery_once_quantity { get; set; }
        public string delivery_type { get; set; }
        public DateTime? end_date { get; set; }
        public int? interval_days { get; set; }
        public string item_no { get; set; }
        /// <summary>
        /// item_quantity, left_quantity and used_quantity are nullable ints while plan_qty and
        /// real_qty are nullable decimals, so mixing them needs a conversion.
        /// </summary>
        public int? item_quantity { get; set; }
        public int? left_quantity { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public decimal? plan_qty { get; set; }
        public string plan_state { get; set; }
        public decimal? real_qty { get; set; }
        public string sale_id { get; set; }
        public string sheet_flag { get; set; }
        /// <summary>
        /// total_price and unit_price are stored separately. Nothing in this class keeps
        /// total_price in step with unit_price and the quantities.
        /// </summary>
        public decimal? total_price { get; set; }
        public decimal? unit_price { get; set; }
        public int? used_quantity { get; set; }
    }
}
