using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 
    /// 首页->销售分析 应用服务DTO
    /// </summary>
    public class ChartSaleBrandRateAmtAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 品牌编号
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? so_amt { get; set; }

        /// <summary>
        /// 占比
        /// </summary>
        public decimal? rate { get; set; }
    }
}
