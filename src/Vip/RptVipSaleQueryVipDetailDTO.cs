using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Property names must match the column aliases in the report SQL. Columns with no property
    /// here, such as card_type, birthday and mobile, are not mapped. sale_money and sale_qty are
    /// net per-flow totals, so returns make them negative.
    /// </summary>
    public class RptVipSaleQueryVipDetailDTO: BaseReportDTO
    {
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 交易日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 会员类型名称
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 宝宝出生日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? baby_birthday { get; set; }
        /// <summary>
        /// 预产期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pre_birthdate { get; set; }
        /// <summary>
        /// 建卡日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? vip_date { get; set; }
    }
}
