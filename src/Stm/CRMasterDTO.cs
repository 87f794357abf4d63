using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The head of a stock-count sheet (CR, t_im_check_master): the branch counted, the count batch, the pre-count sheet it takes its lines from and the range (classes or brands) it covers.
    /// </summary>
    public class CRMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string check_no { get; set; }

        public string voucher_no { get; set; }

        public string oper_range { get; set; }

        public string check_cls { get; set; }
    }
}
