using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// (会员储蓄使用汇总表)
    /// </summary>
    public class RptDibsSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// branch_no
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// branch_name
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// oper_id
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// oper_name
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// pay_amount
        /// </summary>
        public decimal? pay_amount { get; set; }
        /// <summary>
        /// already_amount
        /// </summary>
        public decimal? already_amount { get; set; }
    }
}
