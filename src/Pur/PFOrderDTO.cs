using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 供应商进价调整单列表的一行: the sheet, its supplier and the names of the branches it applies to.
    /// </summary>
    public class PFOrderDTO
    {
        public string sheet_no { get; set; }
        public string trans_no { get; set; }
        public bool approved { get; set; }
        public string approve_flag { get; set; }
        public string branch_no { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        /// <summary>适用机构: the numbers as stored, the names once listed</summary>
        public string branch_list { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? start_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? end_date { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string confirm_manName { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        public string memo { get; set; }
    }
}
