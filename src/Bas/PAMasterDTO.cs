using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// POS价格调整单主表 DTO
    /// </summary>
    public class PAMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 分店
        /// </summary>
        public string branch_list { get; set; }

        /// <summary>
        /// 分店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 分店区域
        /// </summary>
        public string branch_area { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? start_date { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? end_date { get; set; }

        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 审批状态
        /// </summary>
        public string audit_status { get; set; }

        /// <summary>
        /// 定时调价 
        /// </summary>
        public bool isStop { get; set; }
    }
}
