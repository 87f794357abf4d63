using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Head of a business sheet (purchase, delivery, wholesale, stock ...): the sheet head plus
    /// the approval fields.
    /// </summary>
    [Serializable]
    public class BaseBusinessMasterDTO : BaseSheetMasterDTO
    {
        /// <summary>审核日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>审核人</summary>
        public string confirm_man { get; set; }

        /// <summary>审核人名称</summary>
        public string confirm_manName { get; set; }

        /// <summary>审核完毕</summary>
        public bool isApproved { get; set; }

        /// <summary>审核标记</summary>
        public string approve_flag { get; set; }
    }
}
