/*
 * Describes one row of a payment-detail report: branch, cashier, sheet, pay way and amount paid
 * in, with both dates read and written through EvmetorDateTimeConverter.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptJKRecordJKPayWayDetailDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string casher_id { get; set; }

        public string casher_name { get; set; }

        public string sheet_no { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? sell_date { get; set; }

        public string pay_way { get; set; }

        public string pay_name { get; set; }

        /// <summary>
        /// Nullable, so a row with no recorded amount deserializes as null rather than zero.
        /// </summary>
        public decimal? payin_amount { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? payin_date { get; set; }

        public string memo { get; set; }
    }
}
