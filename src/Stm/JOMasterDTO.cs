using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The head of a loss sheet (JO, t_im_sheet_master): the branch, the reason, the supplier and who ordered it.
    /// </summary>
    public class JOMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string d_branch_no { get; set; }

        public string db_no { get; set; }

        public string sup_no { get; set; }

        public string voucher_no { get; set; }

        public string order_man { get; set; }

        public string reason_no { get; set; }
    }
}
