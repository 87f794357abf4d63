/*
 * Holds one row of the per-store staff and area analysis, with property names matching the query's
 * column aliases and nullable numeric values.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchSalePeopleAnalysisDTO : BaseReportDTO
    {
       public string branch_no { get; set; }

        public string branch_name { get; set; }

        public Nullable<int> oper_num { get; set; }

        public Nullable<decimal> area { get; set; }

        public Nullable<int> saledays { get; set; }

        public Nullable<decimal> sale_amt { get; set; }

        public Nullable<decimal> rjamt { get; set; }
        public Nullable<decimal> branchamt { get; set; }
    }
}
