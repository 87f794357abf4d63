using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// The head of a sheet of type TY, 采购清单: a purchase list: its branches, people, dates and state.
    /// </summary>
    public class TYMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_name { get; set; }

        public string branch_no { get; set; }

        public string d_branch_name { get; set; }

        public string d_branch_no { get; set; }

        public bool? isStop { get; set; }

        public string order_man { get; set; }

        public string sup_no { get; set; }

        public string voucher_no { get; set; }
    }
}
