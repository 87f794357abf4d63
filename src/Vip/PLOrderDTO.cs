using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One member plus-price plan in the sheet list.
    /// </summary>
    public class PLOrderDTO
    {
        /// <summary>单据号</summary>
        public string sheet_no { get; set; }

        /// <summary>方案名称</summary>
        public string plan_name { get; set; }

        /// <summary>审核标记</summary>
        public string approve_flag { get; set; }

        /// <summary>停用标记</summary>
        public string stop_flag { get; set; }

        /// <summary>开始日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? start_date { get; set; }

        /// <summary>结束日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? end_date { get; set; }

        /// <summary>操作员</summary>
        public string oper_id { get; set; }

        /// <summary>操作日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>审核人</summary>
        public string confirm_man { get; set; }

        /// <summary>审核日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>备注</summary>
        public string memo { get; set; }
    }
}
