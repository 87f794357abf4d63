using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购进货单 (PI) 单头: the receiving branch, the supplier, the order it comes from and the
    /// payment terms of a purchase sheet (t_pm_sheet_master, trans_no PI).
    /// </summary>
    public class PIMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>收货机构</summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>供应商编码 (supcust_no)</summary>
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        /// <summary>业务员</summary>
        public string order_man { get; set; }
        public string order_manName { get; set; }
        /// <summary>付款日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
        /// <summary>结算方式</summary>
        public string sale_way { get; set; }
        /// <summary>采购订单号</summary>
        public string voucher_no { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        public string order_status { get; set; }
        public string audit_status { get; set; }
        public byte[] time_stamp { get; set; }
    }
}
