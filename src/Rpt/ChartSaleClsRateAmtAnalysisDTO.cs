using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 功能描述    ：查询统计 => 分类销售比
    /// </summary>
    public class ChartSaleClsRateAmtAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 单品分类
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 分类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 分类销售额
        /// </summary>
        public decimal? so_amt { get; set; }

        /// <summary>
        /// 比率
        /// </summary>
        public decimal? rate { get; set; }
    }
}
