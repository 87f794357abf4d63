using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// TNMasterDTO
    /// </summary>
    public class TNMasterDTO : BaseBusinessMasterDTO
    {
    
        public string branch_name { get; set; }

        public string branch_no { get; set; }

        public string d_branch_name { get; set; }

        public string d_branch_no { get; set; }

        public string order_man { get; set; }

        public string sup_no { get; set; }

        public string voucher_no { get; set; }
    }
}
