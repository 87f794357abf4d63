/*
 * Carries one row of the monthly salesman target report: the month, the salesman's code and name,
 * the target and actual amounts, the achieved ratio, and the branch.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Core;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTargetAtSellManMonthDTO : BaseReportDTO
    {

        public string year_month
        {
            get;
            set;
        }
        public string code_id
        {
            get;
            set;
        }
        public string codeName
        {
            get;
            set;
        }
        public decimal? targetamt
        {
            get;
            set;
        }
        public decimal? yearamt
        {
            get;
            set;
        }
        /// <summary>
        /// The achieved ratio is actual over target, set to 1 by the query when the target is zero.
        /// </summary>
        public decimal? monthper
        {
            get;
            set;
        }

        public string branch_no
        {
            get;
            set;
        }


        public string branch_name
        {
            get;
            set;
        }
    }
}
