using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 门市返佣明细
    /// </summary>
    public class RptBranchExtractBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// 门市编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门市名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 返佣金额
        /// </summary>
        public decimal? sale_extract_amt { get; set; }
        /// <summary>
        /// 接待人数
        /// </summary>
        public int person_num { get; set; }
        /// <summary>
        /// 人头费
        /// </summary>
        public decimal? person_price { get; set; }
        /// <summary>
        /// 人头返佣金额
        /// </summary>
        public decimal? person_extract_amt { get; set; }
        /// <summary>
        /// 总计返佣金额
        /// </summary>
        public decimal? all_extract_amt { get; set; }
        /// <summary>
        /// 返佣比例
        /// </summary>
        public decimal? extract_rate { get; set; }
    }
}
