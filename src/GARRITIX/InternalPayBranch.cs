using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// InternalPayBranch
    /// </summary>
    public class InternalPayBranch
    {
    
        public string apply_branch_name { get; set; }

        public string apply_branch_no { get; set; }

        public string branch_clsno { get; set; }

        public string curr_trade_type { get; set; }

        public string id { get; set; }

        public string man { get; set; }

        public string name { get; set; }

        public string tel { get; set; }
    }
}
