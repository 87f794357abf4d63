/*
 * One row of the purchase order list, the same shape as PIOrderDTO: settable properties with no
 * logic, filled by the list query and sent as JSON, with oper_date and work_date written through
 * EvmetorDateTimeConverter.
 */
using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订单列表的一行: a purchase order as the sheet lists and pickers show it.
    /// </summary>
    public class POOrderDTO
    {
        public string sheet_no { get; set; }
        public string trans_no { get; set; }
        /// <summary>
        /// approved and approve_flag are set on their own, one as a bool and one as a string.
        /// </summary>
        public bool approved { get; set; }
        public string approve_flag { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>门店区域 (t_bd_branch_info.branch_clsno)</summary>
        public string branch_clsno { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        /// <summary>
        /// Nullable, so a row without an amount keeps null, not 0.
        /// </summary>
        public decimal? sheet_amt { get; set; }
        public string voucher_no { get; set; }
        public string order_status { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        /// <summary>
        /// The name sits beside the code; this type does not look it up.
        /// </summary>
        public string order_man { get; set; }
        public string order_manName { get; set; }
        public string memo { get; set; }
    }
}
