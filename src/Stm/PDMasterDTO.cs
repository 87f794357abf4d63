using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The head of a store stock-take (PD, t_im_check_init): the branch and the range (classes or brands) it covers.
    /// </summary>
    public class PDMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string oper_range { get; set; }

        public string check_cls { get; set; }
    }
}
