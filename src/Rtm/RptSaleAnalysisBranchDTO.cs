using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 品类品牌销售分析 报表
    /// </summary>
	public class RptSaleAnalysisBranchDTO : BaseReportDTO
	{
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 记录归属分类编码 
        /// </summary>
        public string branch_clsno { get; set; }
        /// <summary>
        /// 记录归属分类名称
        /// </summary>
        public string branch_clsname { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? ret_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? ret_amt { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? giv_qty { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? giv_amt { get; set; }
        /// <summary>
        /// 原价金额
        /// </summary>
        public decimal? source_amt { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? pre_amt { get; set; }

        /// <summary>
        /// 数量小计
        /// </summary>
        public decimal? sum_qty { get; set; }
        /// <summary>
        /// 金额小计
        /// </summary>
        public decimal? sum_amt { get; set; }

        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }

        /// <summary>
        /// 税额 
        /// </summary>        
        public decimal? tax_amt { get; set; }

    }
}
