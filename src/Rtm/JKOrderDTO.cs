/*
 * Row shape for a list of payin sheets, with approval held as a bool and names alongside the ids.
 * sheet_amt and oper_date pass through custom Newtonsoft.Json converters, while selldate has none
 * and serializes by default.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class JKOrderDTO
    {
        public string sheet_no { get; set; }
        public string branch_no { get; set; }
        public bool approved { get; set; }//是否已审核
        public string branch_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }
        public DateTime? selldate { get; set; }
    }
}
