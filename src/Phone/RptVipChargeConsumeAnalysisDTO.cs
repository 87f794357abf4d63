using EVMETOR.ESHOP5.Domain.Core.Attributes;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 每日储值消费分析表DTO
    /// </summary>
    [JsonCnName("每日储值消费分析")]
    public class RptVipChargeConsumeAnalysisDTO:BasePhoneReportDTO
    {
        /// <summary>
        /// 日期
        /// </summary>
        [JsonCnName("日期")]
        public string oper_date { get; set; }

        /// <summary>
        /// 储值金额
        /// </summary>
        [JsonCnName("储值金额")]
        public decimal? charge_amt { get; set; }

        /// <summary>
        /// 消费金额
        /// </summary>
        [JsonCnName("消费金额")]
        public decimal? consume_amt { get; set; }

        /// <summary>
        /// 占比
        /// </summary>
        [JsonCnName("占比")]
        public decimal? amt_per { get; set; }
    }
}
