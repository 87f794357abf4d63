using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

/// <summary>
/// 预定单
/// </summary>
namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货单主单DTO
    /// </summary>
    public class YXMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 是否停用
        /// </summary>
        public bool? isStop { get; set; }

        /// <summary>
        /// 供应商编号
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 分店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 分店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 有效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 订货人
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 订货人名称
        /// </summary>
        public string order_manName { get; set; }

        /// <summary>
        /// 业务订单
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// The audit status is a string kept apart from order_status, so a sheet carries both
        /// values independently.
        /// </summary>
        public string audit_status { get; set; }
    }
}
