/*
 * Holds one result row of the salesperson plan analysis. Entity Framework's SqlQuery fills it by
 * matching the selected columns deduct_no, end_goal and deduct_num to these same-named properties,
 * and the numeric ones are nullable so that database NULLs can be stored.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class MRptSaleManPlanAnalysissDTO : EVMETOR.ESHOP5.Application.Core.BasePhoneReportDTO
    {
        private string deduct_no1;
        public string deduct_no
        {
            get { return deduct_no1; }
            set { deduct_no1 = value; }
        }

        private Nullable<decimal> end_goal1;
        public Nullable<decimal> end_goal
        {
            get { return end_goal1; }
            set { end_goal1 = value; }
        }

        private Nullable<decimal> deduct_num1;
        public Nullable<decimal> deduct_num
        {
            get { return deduct_num1; }
            set { deduct_num1 = value; }
        }

    }
}
