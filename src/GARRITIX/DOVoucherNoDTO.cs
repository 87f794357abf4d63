using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// A source sheet offered to a voucher picker (要货单, 订单 ...): its number, its branch and
    /// receiving branch (d_branch), supplier, state and whether another sheet has taken it in.
    /// </summary>
    public class DOVoucherNoDTO
    {
        public string sheet_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public string supply_no { get; set; }
        public string supply_name { get; set; }
        public string order_status { get; set; }
        public string memo { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        /// <summary>已引用</summary>
        public bool Used_Voucher { get; set; }
        public string Used_VoucherText { get; set; }
    }
}
