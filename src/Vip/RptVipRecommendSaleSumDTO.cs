using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 推荐人销售统计报表DTO
    /// </summary>
    public class RptVipRecommendSaleSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 卡类型
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡识别码
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 生日
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? birthday { get; set; }
        /// <summary>
        /// 家庭地址
        /// </summary>
        public string vip_add { get; set; }
        /// <summary>
        /// 家庭电话
        /// </summary>
        public string vip_tel { get; set; }
        /// <summary>
        /// 手机
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 发卡日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? vip_date { get; set; }
        /// <summary>
        /// 提单人员姓名
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 所属门店姓名
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 推单销售员姓名
        /// </summary>
        public string sale_name { get; set; }
    }
}
