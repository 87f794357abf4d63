using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Attributes;
using System;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One service line in a package plan. Every number is nullable, so a missing value arrives as
    /// null rather than zero.
    /// </summary>
    public class JiCiPackagePlanDTO
    {
        /// <summary>
        /// 服务编号
        /// </summary>
        public string server_no { get; set; }

        /// <summary>
        /// 服务名称
        /// </summary>

        public string server_name { get; set; }

        /// <summary>
        /// 服务数量
        /// </summary>
        public decimal? server_qty { get; set; }

        /// <summary>
        /// 卡种类
        /// </summary>
        public string card_type { get; set; }

        /// <summary>
        /// 消费次数
        /// </summary>
        public int? consum_num { get; set; }

        /// <summary>
        /// 会员服务金额
        /// </summary>
        public decimal? consum_amt { get; set; }

        /// <summary>
        /// 标准售价
        /// </summary>

        public decimal? original_consum_amt { get; set; }

        /// <summary>
        /// 默认有效天数
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime default_valid_date { get; set; }
    }
}
