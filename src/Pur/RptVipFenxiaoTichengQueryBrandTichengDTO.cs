using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Rebate row keyed by brand instead of product or category. item_brand holds the brand code
    /// and item_brandname its display name.
    /// </summary>
    public class RptVipFenxiaoTichengQueryBrandTichengDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 会员ID
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 会员号
        /// </summary>
        public string card_no { get; set; }
       
        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }
      
        /// <summary>
        /// 会员等级
        /// </summary>
        public string card_type { get; set; }
       
        /// <summary>
        /// 销售品牌
        /// </summary>
        public string item_brand { get; set; }
      
        /// <summary>
        /// 销售品牌名称
        /// </summary>
        public string item_brandname { get; set; }
      
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
     
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
     
        /// <summary>
        /// 分销返利比例
        /// </summary>
        public decimal? deduct_rate { get; set; }
      
        /// <summary>
        /// 分销返利总额
        /// </summary>
        public decimal? deduct_amt { get; set; }

    }
}
