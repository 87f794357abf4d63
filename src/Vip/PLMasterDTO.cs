using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Head of a member plus-price plan (PL): the plan's name and period, and its stop state.
    /// </summary>
    public class PLMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>方案名称</summary>
        public string plan_name { get; set; }

        /// <summary>开始日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? start_date { get; set; }

        /// <summary>结束日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? end_date { get; set; }

        /// <summary>停用标记</summary>
        public string stop_flag { get; set; }

        /// <summary>停用日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? stop_date { get; set; }
    }
}
