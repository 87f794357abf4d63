/*
 * Describes one row of a back-order list with snake_case properties that Json.NET serializes under
 * these names by default. sheet_amt, oper_date and work_date are nullable, so a missing value
 * stays null rather than becoming zero.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoBackOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string bom_branch_no { get; set; }
        public string bom_branch_name { get; set; }
        public string sup_name { get; set; }
        /// <summary>
        /// The amount and both dates are read and written through the project's own converters, not
        /// the Json.NET defaults.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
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


    }
}
