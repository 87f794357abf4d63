using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Attributes;
namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row of the per-brand monthly report. Property names must match the SQL column aliases
    /// for binding.
    /// </summary>
    public class RptSalesMonthAnalysisBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// 品牌编号
        /// </summary>
        public string group_no { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string group_name { get; set; }
        /// <summary>
        /// 一月销售
        /// </summary>
        public decimal? amt_1 { get; set; }
        /// <summary>
        /// 二月销售
        /// </summary>
        public decimal? amt_2 { get; set; }
        /// <summary>
        /// 三月销售
        /// </summary>
        public decimal? amt_3 { get; set; }
        /// <summary>
        /// 四月销售
        /// </summary>
        public decimal? amt_4 { get; set; }
        /// <summary>
        /// 五月销售
        /// </summary>
        public decimal? amt_5 { get; set; }
        /// <summary>
        /// 六月销售
        /// </summary>
        public decimal? amt_6 { get; set; }
        /// <summary>
        /// 七月销售
        /// </summary>
        public decimal? amt_7 { get; set; }
        /// <summary>
        /// 八月销售
        /// </summary>
        public decimal? amt_8 { get; set; }
        /// <summary>
        /// 九月销售
        /// </summary>
        public decimal? amt_9 { get; set; }
        /// <summary>
        /// 十月销售
        /// </summary>
        public decimal? amt_10 { get; set; }
        /// <summary>
        /// 十一月销售
        /// </summary>
        public decimal? amt_11 { get; set; }
        /// <summary>
        /// 十二月销售
        /// </summary>
        public decimal? amt_12 { get; set; }
        /// <summary>
        /// 一月毛利
        /// </summary>
        public decimal? prof_1 { get; set; }
        /// <summary>
        /// 二月毛利
        /// </summary>
        public decimal? prof_2 { get; set; }
        /// <summary>
        /// 三月毛利
        /// </summary>
        public decimal? prof_3 { get; set; }
        /// <summary>
        /// 四月毛利
        /// </summary>
        public decimal? prof_4 { get; set; }
        /// <summary>
        /// 五月毛利
        /// </summary>
        public decimal? prof_5 { get; set; }
        /// <summary>
        /// 六月毛利
        /// </summary>
        public decimal? prof_6 { get; set; }
        /// <summary>
        /// 七月毛利
        /// </summary>
        public decimal? prof_7 { get; set; }
        /// <summary>
        /// 八月毛利
        /// </summary>
        public decimal? prof_8 { get; set; }
        /// <summary>
        /// 九月毛利
        /// </summary>
        public decimal? prof_9 { get; set; }
        /// <summary>
        /// 十月毛利
        /// </summary>
        public decimal? prof_10 { get; set; }
        /// <summary>
        /// 十一月毛利
        /// </summary>
        public decimal? prof_11 { get; set; }
        /// <summary>
        /// 十二月毛利
        /// </summary>
        public decimal? prof_12 { get; set; }
    }
}
