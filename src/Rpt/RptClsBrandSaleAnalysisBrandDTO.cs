namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 商品销售分析-分商牌Dto对象
    /// </summary>
    public class RptClsBrandSaleAnalysisBrandDTO : RptClsBrandSaleAnalysisBaseDTO
    {
        /// <summary>
        /// 商品销售分析-商牌编码
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 商品销售分析-商牌名称
        /// </summary>
        public string item_brandname { get; set; }
    }
}
