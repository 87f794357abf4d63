/*
 * Plain data carrier for a stored order that Json.NET reads and writes. Property names stay in
 * snake case so they map straight to JSON keys, and only consum_amt goes through a custom
 * converter.
 */
using Newtonsoft.Json;

using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Vip
{
    public class StoredOrderDTO
    {
        public string server_no { get; set; }
        public string server_id { get; set; }
        public string server_name { get; set; }
        /// <summary>
        /// Read and written through EvmetorDecimalConverter rather than Json.NET's default decimal
        /// handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? consum_amt { get; set; }

        /// <summary>
        /// These are nullable, so a missing or null JSON value stays null instead of becoming zero.
        /// </summary>
        public int? consum_count { get; set; }
        public int? valid_days { get; set; }

        public string branch_no { get; set; }

        public string stored_flag { get; set; }

        public string stop_flag { get; set; }

        public string memo { get; set; }

        public string branch_name { get; set; }
    }
}
