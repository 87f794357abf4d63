using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// The head of a sheet of type DI, 配货入库单: a store's receipt of distributed goods: its branches, people, dates and state.
    /// </summary>
    public class DIMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }

        public string d_branch_no { get; set; }

        public string order_man { get; set; }

        public string package_list { get; set; }

        public string sup_no { get; set; }

        public string voucher_no { get; set; }
    }
}
