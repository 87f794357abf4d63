/*
 * Carries one row of a requisition or transfer-request status report as plain settable properties
 * on top of the BaseReportDTO fields; both dates are nullable and pass through
 * EvmetorDateTimeConverter when Newtonsoft.Json serializes the row.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// A requisition (DY) or transfer request (AP) line with its shipping and receiving status.
    /// </summary>
    public class RptReplenishTraceStateDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string d_branch_no { get; set; }

        public string branch_name { get; set; }

        public string dbranch_name { get; set; }

        /// <summary>
        /// Nullable, so a row with no date keeps null instead of DateTime.MinValue.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        public string sheet_no { get; set; }

        public string order_status { get; set; }

        public string in_flag { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        public string trans_no { get; set; }

        public string voucher_no { get; set; }
    }
}
