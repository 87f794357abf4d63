using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// TAMasterDTO
    /// </summary>
    public class TAMasterDTO : BaseBusinessMasterDTO
    {
    
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? area_appr_date { get; set; }

        public string area_appr_flag { get; set; }

        public string area_appr_man { get; set; }

        public string branch_name { get; set; }

        public string branch_no { get; set; }

        public string d_branch_name { get; set; }

        public string d_branch_no { get; set; }

        public bool? isStop { get; set; }

        public string order_man { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? other_appr_date { get; set; }

        public string other_appr_flag { get; set; }

        public string other_appr_man { get; set; }

        public string sup_no { get; set; }

        public string voucher_no { get; set; }
    }
}
