using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Row of the per-product rebate summary. It has no plan_no or push_way, unlike the detail row,
    /// and its amounts and rate are nullable decimals.
    /// </summary>
    public class RptVipFenxiaoTichengQueryItemTichengDTO : BaseReportDTO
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
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        

        /// <summary>
        /// Unit number of the product, as in the detail row.
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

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
