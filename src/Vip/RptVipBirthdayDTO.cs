using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// These property names match the column aliases of the birthday report query, so keep both
    /// sides in step when either is renamed. The query also returns columns with no property here,
    /// such as vip_tax, card_status and oper_date. The points fields are nullable, though the
    /// query's ISNULL never yields NULL for them.
    /// </summary>
    public class RptVipBirthdayDTO : BaseReportDTO
    {
        /// <summary>
        /// 公历/农历
        /// </summary>
        public string bth_flagname { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 证件编号
        /// </summary>
        public string card_no { get; set; }

        /// <summary>
        /// 会员类型
        /// </summary>
        public string card_type { get; set; }

        /// <summary>
        /// 会员卡开卡门店
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 会员生日
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? birthday { get; set; }

        /// <summary>
        /// 会员性别
        /// </summary>
        public string vip_sex { get; set; }

        /// <summary>
        /// 会员地址
        /// </summary>
        public string vip_add { get; set; }

        /// <summary>
        /// 邮编
        /// </summary>
        public string vip_zip { get; set; }

        /// <summary>
        /// 会员电话
        /// </summary>
        public string vip_tel { get; set; }

        /// <summary>
        /// 会员邮箱
        /// </summary>
        public string vip_email { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 积分累积
        /// </summary>
        public decimal? acc_num { get; set; }
        /// <summary>
        /// 已兑积分
        /// </summary>
        public decimal? dec_num { get; set; }
        /// <summary>
        /// 现有积分
        /// </summary>
        public decimal? now_acc_num { get; set; }
    }
}
