using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// One row of the sheet list. It carries the agency and approver names but not their codes. The
    /// amount and date are serialized through the Evmetor JSON converters.
    /// </summary>
    public class TEOrderDTO
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 是否审核
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 旅行社名称
        /// </summary>
        public string agency_name { get; set; }

        /// <summary>
        /// 合计金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 制单人
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 制单日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
