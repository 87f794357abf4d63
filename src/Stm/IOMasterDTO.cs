using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The head of an in/out sheet (IO, t_im_sheet_master): the branch and the other branch, the supplier, the voucher it comes from and who ordered it.
    /// </summary>
    public class IOMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string d_branch_no { get; set; }

        public string d_branch_name { get; set; }

        public string sup_no { get; set; }

        public string voucher_no { get; set; }

        public string order_man { get; set; }
    }
}
