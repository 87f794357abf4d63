using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Properties are filled by matching the report query's column aliases, so renaming one
    /// requires renaming the alias. fa_status holds display text, not the stored code.
    /// consumption_Date is yyyy-mm-dd text (style 120 cut to 10 chars). save_flowno comes from
    /// fa_flow_no.
    /// </summary>
    public class RptVipFenxiaoTichengQueryExtTichengDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 机构号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// 小票号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 消费日期
        /// </summary>
        public string consumption_Date { get; set; }

        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal consumption_amt { get; set; }

        /// <summary>
        /// 分销提成
        /// </summary>
        public decimal deduct_amt { get; set; }
        /// <summary>
        /// 转储状态
        /// </summary>
        public string fa_status { get; set; }
        /// <summary>
        /// 转储时间
        /// </summary>
        public DateTime? fa_date { get; set; }
        /// <summary>
        /// 转储单号
        /// </summary>
        public string save_flowno { get; set; }
        /// <summary>
        /// 推荐人ID
        /// </summary>
        public string referrer_id { get; set; }
        /// <summary>
        /// 推荐人姓名
        /// </summary>
        public string referrer_name { get; set; }
    }
}
