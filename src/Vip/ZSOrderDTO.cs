using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Order header for a promotion plan. Unlike ZSMasterDTO it has no base type. sheet_qty and
    /// oper_date go through the project's own JSON converters, so their wire format follows those
    /// converters and not the Newtonsoft defaults.
    /// </summary>
    public class ZSOrderDTO
    {
        /// <summary>
        /// 促销单单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public bool approved { get; set; }
        /// <summary>
        /// 促销方案号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 单据数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_qty { get; set; }
        /// <summary>
        /// 操作员ID
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 确认人姓名
        /// </summary>
        public string confirm_manName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

    }
}
