/*
 * Holds one order sheet's header as a flat row: sheet number, warehouses, supplier, operator,
 * status fields and dates. Only sheet_amt, oper_date and work_date carry converters, so every
 * other field serializes with the Newtonsoft.Json defaults.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

using System;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MBOrderDTO
    {

        public string sheet_no { get; set; }


        /// <summary>
        /// A plain bool, so an unset value reads as false and can't be told apart from a false one.
        /// </summary>
        public bool approved { get; set; }
        public string branch_no { get; set; }

        public string branch_name { get; set; }


        public string bom_branch_no { get; set; }

        public string bom_branch_name { get; set; }

        public string sup_name { get; set; }


        /// <summary>
        /// The sheet total is written through EvmetorDecimalConverter, and null is allowed.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        public string oper_id { get; set; }

        public string oper_name { get; set; }

        /// <summary>
        /// Operation time is written through EvmetorDateTimeConverter, and null is allowed.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        public string order_status { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }

        public string reason_no { get; set; }
        public string reason_name { get; set; }


        /// <summary>
        /// A separate string from order_status.
        /// </summary>
        public string audit_status { get; set; }

        public string db_no { get; set; }

        /// <summary>
        /// Uses the same converter as oper_date, so both dates are written in one format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
    }
}
