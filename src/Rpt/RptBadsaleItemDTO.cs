using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One slow-selling item at one branch: the columns of the report without branches plus the branch.
    /// </summary>
    public class RptBadsaleItemDTO : RptBadsaleItemNoBranchDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }
    }
}

