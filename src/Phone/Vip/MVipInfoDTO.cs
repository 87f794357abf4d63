using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone.Vip
{
    /// <summary>
    /// 会员信息 (phone): a member with type, tags, last purchase and mother-and-baby details.
    /// The dates come as yyyy-MM-dd text.
    /// </summary>
    public class MVipInfoDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string vip_tel { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 生日
        /// </summary>
        public string birthday { get; set; }
        /// <summary>
        /// 最近消费日期
        /// </summary>
        public string latest_consum_date { get; set; }
        /// <summary>
        /// 会员标签
        /// </summary>
        public string vip_tag { get; set; }
        /// <summary>
        /// 妈妈姓名
        /// </summary>
        public string mother_name { get; set; }
        /// <summary>
        /// 预产期
        /// </summary>
        public string pre_birthdate { get; set; }
        /// <summary>
        /// 宝宝姓名
        /// </summary>
        public string baby_name { get; set; }
        /// <summary>
        /// 宝宝生日
        /// </summary>
        public string baby_birthday { get; set; }
        /// <summary>
        /// 公历/农历
        /// </summary>
        public string birth_flag { get; set; }
        /// <summary>
        /// 宝宝性别
        /// </summary>
        public string baby_sex { get; set; }
        /// <summary>
        /// 纸尿裤品牌
        /// </summary>
        public string diaper_brand { get; set; }
        /// <summary>
        /// 建档日期
        /// </summary>
        public string oper_date { get; set; }
    }
}
