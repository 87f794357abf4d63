using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

/// <summary>
/// 进货管理
/// </summary>
namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货单DTO
    /// </summary>
    public class YXOrderDTO
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 是否审核标识
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 分店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 单据金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }



        /// <summary>
        /// 订货人名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 订货时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<System.DateTime> oper_date { get; set; }

        /// <summary>
        /// 复核人名称
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 是否关闭
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// The audit status is kept as a string separate from the approved flag and from
        /// order_status, so these values are not derived from each other.
        /// </summary>
        public string audit_status { get; set; }
    }
}
