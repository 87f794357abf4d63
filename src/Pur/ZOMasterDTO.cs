using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 要货单列表表体DTO
    /// </summary>
    public class ZOMasterDTO : Core.BaseBusinessMasterDTO
    {
        /// <summary>
        /// 停用标志
        /// </summary>
        public bool? isStop { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 要货门店
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 有效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public System.DateTime? valid_date { get; set; }
        /// <summary>
        /// 生鲜销订人
        /// </summary>
        public string order_man { get; set; }
        /// <summary>
        /// 生鲜销订人
        /// </summary>
        public string order_manName { get; set; }
        /// <summary>
        /// 要订货单号
        /// </summary>
        public string voucher_no { get; set; }
        /// <summary>
        /// 订货单状态 0,1,2,3
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }
        /// <summary>
        /// 首批门店
        /// </summary>
        public string out_branch_no { get; set; }
        /// <summary>
        /// 首批门店名称
        /// </summary>
        public string out_branch_name { get; set; }
    }
}
