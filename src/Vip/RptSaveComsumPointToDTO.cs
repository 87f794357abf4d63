/*
 * Holds one report row of card, member, branch, amount and operation fields, extending
 * BaseReportDTO. The snake_case property names match result column names. Amounts and the date are
 * nullable, so missing values stay null. oper_date is serialized through EvmetorDateTimeConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using System;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaveComsumPointToDTO : BaseReportDTO
    {
        public string flow_no { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? acc_num { get; set; }
        public decimal? consum_amt { get; set; }
        public string oper_des  { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string fakabranch_no { get; set; }
    }

}
