using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// The head of a sheet of type CH, 复核单: the count of goods received against a distribution sheet: its branches, people, dates and state.
    /// </summary>
    public class CHMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }

        public string d_branch_no { get; set; }

        public string order_man { get; set; }

        public string sup_no { get; set; }

        public string voucher_no { get; set; }
    }
}
