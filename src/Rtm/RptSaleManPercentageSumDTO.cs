/*
 * Holds one row of the salesperson commission summary, with one property per column of the outer
 * select in the summary query. profit_amt and profit_rate have a source column only when the
 * profit setting is 1; otherwise the query does not return them.
 */
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 营业员提成汇总
    /// </summary>
    public class RptSaleManPercentageSumDTO : BaseReportDTO
    {

        public string branch_no
        {
            get; set;
        }

        public string branch_name
        {
            get; set;
        }

        public string sale_man
        {
            get; set;
        }

        public string sale_name
        {
            get; set;
        }

        public decimal? sale_qty
        {
            get; set;
        }

        public decimal? sale_money
        {
            get; set;
        }

        /// <summary>
        /// Equals deduct_amt plus break_amt in the summary query.
        /// </summary>
        public decimal? dpfm_amt
        {
            get; set;
        }

        /// <summary>
        /// Deduct_amt divided by sale_money, summed over the outer group; 0 when sales are 0.
        /// </summary>
        public decimal? rate
        {
            get; set;
        }

        public decimal? profit_amt
        {
            get; set;
        }

        public decimal? profit_rate
        {
            get; set;
        }

        public decimal? send_qty
        {
            get; set;
        }

        public decimal? return_qty
        {
            get; set;
        }

        public decimal? deduct_qty
        {
            get; set;
        }

        public decimal? deduct_amt
        {
            get; set;
        }

        public decimal? break_amt
        {
            get; set;
        }
    }
}
