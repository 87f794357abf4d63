using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 特殊会员查询
    /// </summary>
   public class RptVipMombabySpecQueryDTO:BaseReportDTO
    {
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// Member's mobile number. The properties are filled from the query's column aliases, so
        /// renaming one side breaks the other.
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 常规卡卡号
        /// </summary>
        public string card_no { get; set; }

        /// <summary>
        /// 会员卡类型
        /// </summary>
        public string card_type { get; set; }

        /// <summary>
        /// 开卡\来源门店
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 会员名卡
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 宝宝姓名
        /// </summary>
        public string baby_name { get; set; }

        /// <summary>
        /// 宝宝首字母
        /// </summary>
        public string baby_ZJM { get; set; }

        /// <summary>
        /// 宝宝性别
        /// </summary>
        public string baby_sex { get; set; }

        /// <summary>
        /// 宝宝生日
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? baby_birthday { get; set; }

        /// <summary>
        /// 宝宝年龄
        /// </summary>
        public int? baby_age { get; set; }

        /// <summary>
        /// 纸尿裤品牌
        /// </summary>
        public string diaper_brand { get; set; }

        /// <summary>
        /// 宝宝首选奶粉
        /// </summary>
        public string first_milk { get; set; }

        /// <summary>
        /// 第二次使用奶粉
        /// </summary>
        public string second_milk { get; set; }

        /// <summary>
        /// 第三次使用奶粉
        /// </summary>
        public string third_milk { get; set; }

        /// <summary>
        /// 预产期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? pre_birthdate { get; set; }

        /// <summary>
        /// 当前积分
        /// </summary>
        public decimal? now_acc { get; set; }

        /// <summary>
        /// 导购
        /// </summary>
        public string sale_name { get; set; }
    }
}
