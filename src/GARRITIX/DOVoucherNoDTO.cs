using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// A source sheet (voucher) a distribution sheet can be made from: an open requisition (DY), pre-order (YD) or
    /// transfer request (AP), with its branches, supplier and state; Used_Voucher is "1" when a distribution sheet
    /// already names it.
    /// </summary>
    public class DOVoucherNoDTO
    {
        public string sheet_no { get; set; }

        public string trans_no { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string d_branch_no { get; set; }

        public string d_branch_name { get; set; }

        public string supply_no { get; set; }

        public string supply_name { get; set; }

        public string order_status { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        public string memo { get; set; }

        public string Used_Voucher { get; set; }

        public string Used_VoucherText { get; set; }

        /// <summary>The voucher can still be shipped: no distribution sheet names it yet.</summary>
        public bool? can_do { get; set; }
    }
}
