using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Header of a settlement sheet with a travel agency. The bank fields are free text copied
    /// through as given.
    /// </summary>
    public class TEMasterDTO : BaseSheetMasterDTO
    {
        /// <summary>
        /// 是否审核
        /// </summary>
        public bool isApproved { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string approve_flag { get; set; }

        /// <summary>
        /// 旅行社
        /// </summary>
        public string agency_no { get; set; }

        /// <summary>
        /// 旅行社名称
        /// </summary>
        public string agency_name { get; set; }

        /// <summary>
        /// 代收编号
        /// </summary>
        public string reception_no { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }

        /// <summary>
        /// 审核人姓名
        /// </summary>
        public string confirm_manName { get; set; }
        /// <summary>
        /// 业务日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_way { get; set; }

        /// <summary>
        /// 对方名称
        /// </summary>
        public string pay_name { get; set; }

        /// <summary>
        /// audit_status, approve_flag and isApproved are independent properties. Nothing in this
        /// class derives one from another or keeps them consistent, so set each explicitly.
        /// </summary>
        public string audit_status { get; set; }

        /// <summary>
        /// 银行名称
        /// </summary>
        public string bank_name { get; set; }
        /// <summary>
        /// 银行地址
        /// </summary>
        public string bank_address { get; set; }
        /// <summary>
        /// 银行账号
        /// </summary>
        public string bank_no { get; set; }
        public  string agency_cls_name{ get; set; }
    }
}
