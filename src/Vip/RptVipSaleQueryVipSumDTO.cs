/*
 * Holds one row of a member consumption summary: member identity and contact details, card type
 * name, owner and branch names, operator name, spend total, purchase count, days without purchase
 * and four dates. Each property is a plain get/set pair over its private backing field. None of
 * them validates or converts anything, so values pass through unchanged. The numeric and date
 * properties are nullable, so a row can carry no value for them. Json.NET reads the JsonConverter
 * attributes on the date properties when it serializes or deserializes the model.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员消费汇总表模型(销售汇总)
    /// </summary>
    public class RptVipSaleQueryVipSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员ID
        /// </summary>
        private string card_id_field;
        /// <summary>
        /// Card id and card number are separate strings. Keep them apart: a lookup that uses one of
        /// them will not find a row by the other.
        /// </summary>
        public string card_id
        {
            get { return card_id_field; }
            set { card_id_field = value; }
        }
        /// <summary>
        /// 会员卡号
        /// </summary>
        private string card_no_field;
        public string card_no
        {
            get { return card_no_field; }
            set { card_no_field = value; }
        }
        /// <summary>
        /// 会员名称
        /// </summary>
        private string vip_name_field;
        public string vip_name
        {
            get { return vip_name_field; }
            set { vip_name_field = value; }
        }
        /// <summary>
        /// 卡类型名称
        /// </summary>
        private string type_name_field;
        public string type_name
        {
            get { return type_name_field; }
            set { type_name_field = value; }
        }
        /// <summary>
        /// 消费金额
        /// </summary>
        private decimal? sale_money_field;
        /// <summary>
        /// Nullable, so a member with no matching sales can hold null here rather than zero. Code
        /// that adds these values must handle the null case.
        /// </summary>
        public decimal? sale_money
        {
            get { return sale_money_field; }
            set { sale_money_field = value; }
        }
        /// <summary>
        /// 出生日期
        /// </summary>        
        private DateTime? birthday_field;
        /// <summary>
        /// All four date fields of this model (birthday, baby_birthday, pre_birthdate, vip_date)
        /// use EvmetorDateTimeConverter. A new date field needs the same attribute to be written
        /// in the same form.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? birthday
        {
            get { return birthday_field; }
            set { birthday_field = value; }
        }
        /// <summary>
        /// 地址
        /// </summary>
        private string vip_add_field;
        public string vip_add
        {
            get { return vip_add_field; }
            set { vip_add_field = value; }
        }
        /// <summary>
        /// 电话
        /// </summary>
        private string vip_tel_field;
        public string vip_tel
        {
            get { return vip_tel_field; }
            set { vip_tel_field = value; }
        }
        /// <summary>
        /// 手机
        /// </summary>
        private string mobile_field;
        public string mobile
        {
            get { return mobile_field; }
            set { mobile_field = value; }
        }
        /// <summary>
        /// 操作员名称
        /// </summary>
        private String oper_name_field;
        public String oper_name
        {
            get { return oper_name_field; }
            set { oper_name_field = value; }
        }
        /// <summary>
        /// 会员归属
        /// </summary>
        private String sale_name_field;
        public String sale_name
        {
            get { return sale_name_field; }
            set { sale_name_field = value; }
        }
        /// <summary>
        /// 会员归属门店
        /// </summary>
        private String branch_name_field;
        public String branch_name
        {
            get { return branch_name_field; }
            set { branch_name_field = value; }
        }
        /// <summary>
        /// 购买次数
        /// </summary>
        private Int32? sale_count_field;
        /// <summary>
        /// Int32? rather than decimal, so the value is a whole count. Null means no count was
        /// supplied.
        /// </summary>
        public Int32? sale_count
        {
            get { return sale_count_field; }
            set { sale_count_field = value; }
        }
        /// <summary>
        /// 会员未消费天数
        /// </summary>
        private Int32? day_notconsume_field;
        /// <summary>
        /// A whole number of days, nullable like the other counters. The setter accepts any value,
        /// negative ones included.
        /// </summary>
        public Int32? day_notconsume
        {
            get { return day_notconsume_field; }
            set { day_notconsume_field = value; }
        }
        /// <summary>
        /// 宝宝生日
        /// </summary>
        private DateTime? baby_birthday_field;
        /// <summary>
        /// The same converter attribute as on birthday. Removing it would let Json.NET fall back to
        /// its default date format for this property only.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? baby_birthday
        {
            get { return baby_birthday_field; }
            set { baby_birthday_field = value; }
        }
        /// <summary>
        /// 预产期
        /// </summary>
        private DateTime? pre_birthdate_field;
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pre_birthdate
        {
            get { return pre_birthdate_field; }
            set { pre_birthdate_field = value; }
        }
        /// <summary>
        /// 顾客创建时间
        /// </summary>      
        private DateTime? vip_date_field;
        /// <summary>
        /// The last of the converter-tagged dates. The attribute sits on the property and not on
        /// the backing field, so it governs the public JSON member.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? vip_date
        {
            get { return vip_date_field; }
            set { vip_date_field = value; }
        }
    }
}
