using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// One row of the rebate summary report, at branch level. It carries profit and profit_amt,
    /// which the detail row does not have, and it has no all_amt.
    /// </summary>
    public  class RptRebateQuerySummaryDTO:BaseReportDTO
    {
        /// <summary>
        /// 机构编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 区域编码
        /// </summary>
        public string area_no { get; set; }

        /// <summary>
        /// 区域名称
        /// </summary>
        public string area_name { get; set; }

        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? profit { get; set; }

        /// <summary>
        /// 大区返利
        /// </summary>
        public decimal? bigReg_amt { get; set; }

        /// <summary>
        /// 区域返利
        /// </summary>
        public decimal? reg_amt { get; set; }

        /// <summary>
        /// 机构返利
        /// </summary>
        public decimal? branch_amt { get; set; }

        /// <summary>
        /// 纯利
        /// </summary>
        public decimal? profit_amt { get; set; }
    }
}
