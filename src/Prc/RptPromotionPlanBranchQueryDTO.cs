using
 System.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// One result row of the promotion plan report by store. Several property names are the same as
    /// column aliases in the plan-flow query (item_clsno, item_clsname, item_brand, item_brandname,
    /// rule_describe), so renaming one of them can separate it from its column. Most amounts, rates
    /// and quantities are strings. sale_price, price, cost_price and spe_in_price are nullable
    /// decimals, so a missing price stays null instead of becoming zero.
    /// </summary>
    public  class RptPromotionPlanBranchQueryDTO:BaseReportDTO
    {
        /// <summary>
        /// 促销方案单号
        /// </summary> 
        public string plan_no {get;set;}
        /// <summary>
        /// 促销方案名称
        /// </summary> 
        public string plan_name {get;set;}
        /// <summary>
        /// 机构代码
        /// </summary> 
        public string branch_no {get;set;}
        /// <summary>
        /// 机构名称
        /// </summary> 
        public string branch_name {get;set;}
        /// <summary>
        /// 商品编码
        /// </summary> 
        public string item_no {get;set;}
        /// <summary>
        /// 商品名称
        /// </summary> 
        public string item_name {get;set;}
        /// <summary>
        /// 商品货号
        /// </summary> 
        public string item_subno {get;set;}
        /// <summary>
        /// 规则描述
        /// </summary> 
        public string rule_describe {get;set;}
        /// <summary>
        /// 组号
        /// </summary> 
        public string group_no {get;set;}
        /// <summary>
        /// 原售价
        /// </summary> 
        public decimal? sale_price {get;set;}
        /// <summary>
        /// 特价
        /// </summary> 
        public string specPrice {get;set;}
        /// <summary>
        /// 折扣率
        /// </summary>
        public string rate { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public string qty { get; set; }
        /// <summary>
        /// 折扣额
        /// </summary>
        public string all_salemoney { get; set; }
        /// <summary>
        /// 加价额
        /// </summary>
        public string all_addmoney { get; set; }
        /// <summary>
        /// 赠送额
        /// </summary>
        public string all_sendmoney { get; set; }
        /// <summary>
        /// 结算额
        /// </summary>
        public string all_jsmoney { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public string Allqty { get; set; }
        /// <summary>
        /// 会员商品
        /// </summary>
        public string vip_type { get; set; }
        /// <summary>
        /// 星期
        /// </summary>
        public string week { get; set; }
        /// <summary>
        /// 日期起
        /// </summary> 
        public string begin_date {get;set;}
        /// <summary>
        /// 日期止
        /// </summary> 
        public string end_date {get;set;}
        /// <summary>
        /// 时间起
        /// </summary> 
        public string begin_time {get;set;}
        /// <summary>
        /// 时间止
        /// </summary> 
        public string end_time {get;set;}
        /// <summary>
        /// 类别代码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 进价
        /// </summary>
        public decimal? price { get; set; }
        /// <summary>
        /// 进货价
        /// </summary>
        public decimal? cost_price { get; set; }
        /// <summary>
        /// 特价进价
        /// </summary>
        public decimal? spe_in_price { get; set; }
    }
}
