/*
 * Carries a sheet header between layers, adding branch, approver, payment and status text and four
 * dates to BaseSheetMasterDTO. isStop and isApproved are plain flags kept apart from the
 * approve_flag and audit_status strings, and nothing here links them. Json.NET reads and writes
 * each nullable date through EvmetorDateTimeConverter, so changing the wire format of these dates
 * means changing that converter, not these properties.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class GFMasterDTO:BaseSheetMasterDTO
    {
        public bool isStop { get; set; }


        public bool isApproved { get; set; }


        /// <summary>
        /// 审核状态
        /// </summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// 进销标志
        /// </summary>
        public Nullable<int> inout_flag { get; set; }

        public string scheme_name { get; set; }

        public string branch_no { get; set; }

        /// <summary>
        /// 门店名字
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }

        /// <summary>
        /// 审核人名字
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<System.DateTime> begin_date { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<System.DateTime> end_date { get; set; }
        /// <summary>
        /// 业务日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<System.DateTime> work_date { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<System.DateTime> create_date { get; set; }

        public string audit_status { get; set; }

        public string pay_way { get; set; }

        public string pay_name { get; set; }

        public string order_status { get; set; }
    }
}
