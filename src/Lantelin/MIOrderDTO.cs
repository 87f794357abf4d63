/*
 * Flattens a combined-item processing order into one record for JSON, joining sheet, store,
 * warehouse, supplier, operator, status, reason and formula item fields. Newtonsoft.Json handles
 * it, with custom converters on sheet_amt and on both dates.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 组合件加工单
    /// </summary>
    public class MIOrderDTO
    {
        public string sheet_no { get; set; }
        /// <summary>
        /// Non-nullable, so when the JSON has no approved value it stays false instead of null.
        /// </summary>
        public bool approved { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string bom_branch_no { get; set; }
        public string bom_branch_name { get; set; }
        public string sup_name { get; set; }
        /// <summary>
        /// Written and read through EvmetorDecimalConverter instead of the default Newtonsoft
        /// decimal handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        /// <summary>
        /// oper_date and work_date use EvmetorDateTimeConverter, so their JSON format follows that
        /// converter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string order_status { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }
        public string reason_no { get; set; }
        public string reason_name { get; set; }
        public string audit_status { get; set; }
        public string db_no { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        /// <summary>
        /// price has no converter, so unlike sheet_amt it goes through Newtonsoft's default decimal
        /// handling.
        /// </summary>
        public decimal? price { get; set; }
        public String bom_item_name { get; set; }
        public String bom_item_no { get; set; }
        /// <summary>
        /// The only virtual member of this class, so a derived type can override com_item_qty.
        /// </summary>
        public virtual decimal? com_item_qty { get; set; }
    }
}
