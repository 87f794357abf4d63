/*
 * Row shape for the pay-in detail report; property names match the SQL output aliases, such as
 * sell_date, casher_name and sheet_memo, so a rename on either side must be mirrored.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptJKRecordJKDetailDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sheet_no { get; set; }
        public string casher_id { get; set; }
        public string casher_name { get; set; }
        /// <summary>
        /// Both date columns serialize through EvmetorDateTimeConverter and are nullable, so a NULL
        /// column value has somewhere to go.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? sell_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? payin_date { get; set; }
        public decimal? payin_amount { get; set; }
        public string sheet_memo { get; set; }
       
    }
}
