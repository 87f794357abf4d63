namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// 按商品统计报表（不分店铺）-微信DTO
    /// </summary>
    public class RptSaleAnalysisItemNoBranchWeixinDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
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
        /// 中间价毛利额
        /// </summary>
        public decimal? pre_amt { get; set; }
        /// <summary>
        /// 小计数量
        /// </summary>
        public decimal? sum_qty { get; set; }
        /// <summary>
        /// 小计金额
        /// </summary>
        public decimal? sum_amt { get; set; }
        /// <summary>
        /// 子编码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 子名称
        /// </summary>
        public string item_subname { get; set; }
        /// <summary>
        /// 计量单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 分类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 尺码
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 组套属性
        /// </summary>
        public string combine_sta { get; set; }
        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }
        /// <summary>
        /// 税率
        /// </summary>
        public decimal? sale_tax { get; set; }
        /// <summary>
        /// 进价
        /// </summary>
        public decimal? price { get; set; }
        /// <summary>
        /// 商品状态
        /// </summary>
        public string sale_flag { get; set; }

    }
}
