using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员结构分析（宝宝）查询返回结果
    /// </summary>
    public class RptVipStructuralAnalysisQueryBabyDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员卡ID
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string card_type { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 会员名
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 宝宝名称
        /// </summary>
        public string baby_name { get; set; }

        /// <summary>
        /// 宝宝助记码
        /// </summary>
        public string baby_ZJM { get; set; }

        /// <summary>
        /// 宝宝性别
        /// </summary>
        public string baby_sex { get; set; }

        /// <summary>
        /// 生日日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? baby_birthday { get; set; }

        /// <summary>
        /// 宝宝月龄
        /// </summary>
        public int? baby_age { get; set; }

        /// <summary>
        /// 尿布品牌
        /// </summary>
        public string diaper_brand { get; set; }

        /// <summary>
        /// 1段奶
        /// </summary>
        public string first_milk { get; set; }

        /// <summary>
        /// 2段奶
        /// </summary>
        public string second_milk { get; set; }

        /// <summary>
        /// 3段奶
        /// </summary>
        public string third_milk { get; set; }
    }
}
