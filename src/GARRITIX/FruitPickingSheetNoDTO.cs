using System;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// A sheet the picking list can be made from (requisitions DY, distributions DO, wholesale SO and SS): its number,
    /// branch, approval and the names of the branch and the approver.
    /// </summary>
    public class FruitPickingSheetNoDTO
    {
        public string sheet_no { get; set; }

        public string branch_no { get; set; }

        public DateTime? approve_date { get; set; }

        public string approve_man { get; set; }

        public string branch_name { get; set; }

        public string oper_name { get; set; }
    }
}

