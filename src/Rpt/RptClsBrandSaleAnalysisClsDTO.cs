namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 商品销售分析-分类Dto对象
    /// </summary>
    public class RptClsBrandSaleAnalysisClsDTO : RptClsBrandSaleAnalysisBaseDTO
    {
        /// <summary>
        /// 商品销售分析-类编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品销售分析-类名称
        /// </summary>
        public string item_clsname { get; set; }
    }
}
