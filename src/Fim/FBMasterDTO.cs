using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Master part of a branch payment sheet. Both pay_way and pay_name, and both confirm_man and
    /// confirm_manName, carry the same summary: the first of each pair holds the code, the second
    /// the display name.
    /// </summary>
    public  class FBMasterDTO:BaseSheetMasterDTO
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
        /// 付款机构编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 付款机构名称
        /// </summary>
        public string branch_name { get; set; }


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
        /// 下级审核状态
        /// </summary>
        public string audit_status { set; get; }

    }
}
