/*
 * Flat row returned by a sheet query, with approval state, branch and supplier, total amount,
 * operator, date and memo. Only the amount and date use the Evmetor converters.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 订单查询时用
    /// </summary>
    public class ZIOrderDTO
    {
        public string sheet_no { get; set; }
        /// <summary>
        /// Not nullable, so it reads false when absent.
        /// </summary>
        public bool approved { set; get; }

        public string branch_name { get; set; }
        public string sup_name { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        public string oper_name { set; get; }

        /// <summary>
        /// Uses the general date-time converter, not the year-month-day one on the detail dates.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string confirm_manName { set; get; }
        public string memo { get; set; }

        public string sup_no { get; set; }
    }
}
