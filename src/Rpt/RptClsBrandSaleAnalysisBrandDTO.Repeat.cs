using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 品牌销售分析.品牌
    /// </summary>
    public class RptClsBrandSaleAnalysisBrandDTO:RptClsBrandSaleAnalysisBaseDTO
    {
        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }
         /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
    }
}
