using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// One row of the rebate detail report, one per shift flow. all_amt has no column of its own:
    /// the query computes it as bigReg_amt + reg_amt + branch_amt.
    /// </summary>
    public class RptRebateQueryDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 机构编码
        /// </summary>
        public  string branch_no { get; set; }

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
        /// 交班号
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 交班时间
        /// </summary>
        public DateTime? flowoper_date { get; set; }

        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 总返利
        /// </summary>
        public decimal? all_amt { get; set; }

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
    }
}
