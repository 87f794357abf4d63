/*
 * Holds one row of the ledger history report built by RptScoreQueryHisAppService. Its property
 * names match column aliases of that query's SELECT, and its amounts are nullable decimals.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptScoreQueryHisDTO : BaseReportDTO
    {
        public string card_no{ get; set;}
        public string flow_no{ get; set;}
        public decimal? sub_amt{ get; set;}
        public decimal? acc_num{ get; set;}
        public string oper_des{ get; set;}
        public string type_name{ get; set;}
        public string card_id{ get; set;}
        public string oper_name{ get; set;}
        /// <summary>
        /// ope_date is serialized through EvmetorDateTimeConverter rather than the default JSON
        /// date handling. The value itself is the ledger row's ope_date.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? ope_date{ get; set;}
        public string branch_no{ get; set;}
        public string branch_name{ get; set;}
        public string memo { get; set; }
    }
}
