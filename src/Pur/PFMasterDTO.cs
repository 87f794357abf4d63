using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 供应商进价调整单 (PF) 单头: the supplier, the branches the new prices apply to (comma-separated
    /// branch numbers), the period and whether a promotion sheet (DM) is made on approval.
    /// </summary>
    public class PFMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>供应商编码 (supcust_no)</summary>
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        /// <summary>适用机构, comma-separated</summary>
        public string branch_list { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? start_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? end_date { get; set; }
        /// <summary>"1": make a promotion sheet of the special sale prices on approval</summary>
        public string dm_flag { get; set; }
        public string order_status { get; set; }
        public string audit_status { get; set; }
        public byte[] time_stamp { get; set; }
    }
}
