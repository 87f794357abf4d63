using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    using Common = EVMETOR.ESHOP5.Common;
    /// <summary>
    /// One row of the customer-plan report, with fields named as the query columns. The amount and
    /// consume count are strings, not numbers, and is_send holds the report's own text. Both dates
    /// are nullable and serialized through the shared date converter.
    /// </summary>
    public class VGSheetPlanQueryDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 方案号
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 方案名称
        /// </summary>

        public string plan_name { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>

        public string card_no { get; set; }

        /// <summary>
        /// 客户
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Common.EvmetorDateTimeConverter))]
        public DateTime? begin_date { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Common.EvmetorDateTimeConverter))]
        public DateTime? end_date { get; set; }

        /// <summary>
        /// 客户电话
        /// </summary>
        public string phone { get; set; }

        /// <summary>
        /// 地区
        /// </summary>
        public string pay_area { get; set; }

        /// <summary>
        /// 消费金额
        /// </summary>
        public string pay_nums { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }


        /// <summary>
        /// 消费次数
        /// </summary>
        public string consume_count { get; set; }

        /// <summary>
        /// 是否已发送方案
        /// </summary>
        public string is_send { get; set; }

        /// <summary>
        /// 卡类型
        /// </summary>
        public string card_type { get; set; }

    }
}
