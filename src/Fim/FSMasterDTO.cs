using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Master part of a supplier payment sheet. It adds the supplier's bank, address, tax and
    /// contact fields to the branch sheet layout, and keeps code/name pairs for both payment way
    /// and confirmer.
    /// </summary>
    public class FSMasterDTO:BaseSheetMasterDTO
    {
        /// <summary>
        /// 付款方式
        /// </summary>
        public string pay_way { get; set; }

        /// <summary>
        /// 付款方式
        /// </summary>
        public string pay_name { get; set; }

        /// <summary>
        /// 供应商编
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 供应商编
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 付款人编
        /// </summary>
        public string confirm_man { get; set; }

        /// <summary>
        /// 付款人编
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 付款日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>
        /// 审核状态标识
        /// </summary>
        public bool isApproved { set; get; }

        /// <summary>
        /// 审核状态标识
        /// </summary>
        public string approve_flag { set; get; }

        /// <summary>
        /// 退款账号银行属性
        /// </summary>
        public string sup_acct_back { get; set; }

        /// <summary>
        /// 供应商账号
        /// </summary>
        public string sup_acct_no { get; set; }

        /// <summary>
        /// 供应商地址
        /// </summary>
        public string sup_addr { get; set; }

        /// <summary>
        /// 供应商纳税人登记号
        /// </summary>
        public string sup_tax_no { get; set; }


        /// <summary>
        /// 供应商传真
        /// </summary>
        public string sup_fax { get; set; }


        /// <summary>
        /// 供应商普通电话
        /// </summary>
        public string sup_tel { get; set; }

        /// <summary>
        /// 下级审核状态
        /// </summary>
        public string audit_status { set; get; }
    }
}
