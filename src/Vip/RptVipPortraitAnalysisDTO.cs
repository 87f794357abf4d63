namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// The three portrait sections, each filled from one pr_rpt_vip_portrait_analysis call. Query
    /// returns null, not a partly filled object, when any section throws.
    /// </summary>
    public class RptVipPortraitAnalysisDTO
    {
        /// <summary>
        /// 基本信息
        /// </summary>
        public RptVipPortraitAnalysisBaseDTO Base { get; set; }
        /// <summary>
        /// 销售
        /// </summary>
        public RptVipPortraitAnalysisSaleDTO Sale { get; set; }
        /// <summary>
        /// 会员消费积分统计
        /// </summary>
        public RptVipPortraitAnalysisAccDTO Acc { get; set; }
    }
}
