using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员画像·基本信息: the member's card and person (procedure pr_rpt_vip_portrait_analysis,
    /// section portrait_base), with the member's tags and, in the mother-and-baby trade, the first baby.
    /// </summary>
    public class RptVipPortraitAnalysisBaseDTO
    {
        /// <summary>会员卡ID</summary>
        public string card_id { get; set; }
        /// <summary>会员卡号</summary>
        public string card_no { get; set; }
        /// <summary>会员姓名</summary>
        public string vip_name { get; set; }
        /// <summary>性别</summary>
        public string vip_sex { get; set; }
        /// <summary>生日</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? birthday { get; set; }
        /// <summary>手机</summary>
        public string mobile { get; set; }
        /// <summary>会员类型</summary>
        public string card_type { get; set; }
        /// <summary>会员类型名称</summary>
        public string type_name { get; set; }
        /// <summary>开卡门店</summary>
        public string branch_no { get; set; }
        /// <summary>开卡门店名称</summary>
        public string branch_name { get; set; }
        /// <summary>开卡日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? vip_start_date { get; set; }
        /// <summary>专属导购</summary>
        public string sale_id { get; set; }
        /// <summary>导购名称</summary>
        public string sale_name { get; set; }
        /// <summary>消费次数(期间)</summary>
        public int? consume_num { get; set; }
        /// <summary>消费金额(期间)</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? consume_amt { get; set; }
        /// <summary>客单价(期间)</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_amt { get; set; }
        /// <summary>最近消费日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? last_consume_date { get; set; }
        /// <summary>客户标签</summary>
        public List<VipInfoTagDTO> viptags { get; set; }
        /// <summary>宝宝姓名</summary>
        public string baby_name { get; set; }
        /// <summary>宝宝性别</summary>
        public string baby_sex { get; set; }
        /// <summary>宝宝生日</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? baby_birthday { get; set; }
    }

    /// <summary>A tag a member carries.</summary>
    public class VipInfoTagDTO
    {
        public string card_id { get; set; }
        public string tag_id { get; set; }
        public string tag_name { get; set; }
    }

    /// <summary>A member's baby (mother-and-baby trade).</summary>
    public class RptVipPortraitAnalysisBabyDTO
    {
        public string baby_name { get; set; }
        public string baby_sex { get; set; }
        public DateTime? baby_birthday { get; set; }
    }

    /// <summary>
    /// 会员画像·销售偏好: what the member bought most in the period, by item, class and brand.
    /// </summary>
    public class RptVipPortraitAnalysisSaleDTO
    {
        public List<RptVipPortraitAnalysisItemDTO> items { get; set; }
        public List<RptVipPortraitAnalysisItemDTO> clss { get; set; }
        public List<RptVipPortraitAnalysisItemDTO> brands { get; set; }
    }

    /// <summary>
    /// One row of the sales preference (section portrait_sale): flag item, cls or brand, the code
    /// and name, and what the member bought of it.
    /// </summary>
    public class RptVipPortraitAnalysisItemDTO
    {
        public string flag { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_qty { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_amt { get; set; }
        public int? sale_num { get; set; }
    }

    /// <summary>
    /// 会员画像·账户信息 (section portrait_acc): points, stored value and the period's top-ups.
    /// </summary>
    public class RptVipPortraitAnalysisAccDTO
    {
        public string card_id { get; set; }
        /// <summary>当前积分</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? acc_num { get; set; }
        /// <summary>累计积分</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sum_acc_num { get; set; }
        /// <summary>期间充值</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? save_amt { get; set; }
        /// <summary>期间储值消费</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? consum_amt { get; set; }
        /// <summary>计次卡张数</summary>
        public int? stored_num { get; set; }
    }

    /// <summary>寄存明细: an item the member left at a store and what was taken of it.</summary>
    public class RptVipPortraitAnalysisJicunDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string flow_no { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? limit_qty { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? take_qty { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
    }

    /// <summary>计次信息: an approved count card of the member.</summary>
    public class RptVipPortraitAnalysisJiciDTO
    {
        public string server_no { get; set; }
        public string server_name { get; set; }
        public string code_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public int? tot_num { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public int? ret_num { get; set; }
        public string valid_date { get; set; }
        public string branch_name { get; set; }
        public string sheet_no { get; set; }
        public string stored_flag { get; set; }
        public string stored_flag_val { get; set; }
    }
}
