using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 新开VIP并首次消费报表
    /// </summary>
    public class RptVipNewSaleDTO : BaseReportDTO
    {
        /// <summary>
        /// VIP类型名称
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡期号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 消费次数
        /// </summary>
        public int? consum_count { get; set; }
        /// <summary>
        /// 开卡时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 开卡人
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 营业员编码
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 营业员名称
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 预产期
        /// </summary>
        public DateTime? pre_birthdate { get; set; }
        /// <summary>
        /// 宝宝生日
        /// </summary>
        public DateTime? baby_birthday { get; set; }
        /// <summary>
        /// 开单门店
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 初次购物时间
        /// </summary>
        public DateTime? first_sale_date { get; set; }
        /// <summary>
        /// 首次交易金额
        /// </summary>
        public decimal? first_sale_money { get; set; }
    }
}
