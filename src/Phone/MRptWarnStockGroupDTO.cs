namespace EVMETOR.ESHOP5.Application.Phone
{
    using Core;

    /// <summary>
    /// 缺货分类统计查询DTO
    /// </summary>
    public class MRptWarnStockGroupDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 分类合计 
        /// </summary>
        public int? group_count { get; set; }
        /// <summary>
        /// 缺货标记
        /// </summary>
        public string stock_flag { get; set; }

    }
}
