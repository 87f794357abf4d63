using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// A sheet of type DY (要货单: a store's requisition to its distribution centre) in the sheet list: the columns of its head, by name.
    /// </summary>
    public class DYOrderDTO
    {
        public string sheet_no { get; set; }

        public string trans_no { get; set; }

        public string branch_no { get; set; }

        public string d_branch_no { get; set; }

        public string voucher_no { get; set; }

        public string order_man { get; set; }

        public decimal? sheet_amt { get; set; }

        public string approve_flag { get; set; }

        public string order_status { get; set; }

        public string oper_id { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        public string confirm_man { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        public string memo { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
    }
}
