using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Summary row of a top-up order. The amount and the operation time go through custom
    /// Newtonsoft.Json converters; the other fields use default serialization.
    /// </summary>
    public class CXOrderDTO
    {
        /// <summary>
        /// 点卡单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// Approval flag. Being a non-nullable bool, it reads as false when the source omits it, so
        /// "not approved" and "unknown" look the same.
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 交款人
        /// </summary>
        public string guide_name { get; set; }

        /// <summary>
        /// 充值金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 确认人
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 接待单号
        /// </summary>
        public string reception_no { get; set; }
    }
}
