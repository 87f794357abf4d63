/*
 * Holds a payin sheet header as exchanged with the client. On create, JKAppService reads memo,
 * oper_date, time_stamp, branch_no, selldate and payin_date from it. Update also reads sheet_no
 * and oper_id, and approve reads branch_flag. The payment bucket fields are not read by those
 * builders, which set them to zero on create.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class JKMasterDTO : BaseSheetMasterDTO
    {
        public string pay_way { get; set; }
        public string pay_name { get; set; }
        public bool isApproved { get; set; }
        public string approve_flag { get; set; }
        public int? inout_flag { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        /// <summary>
        /// work_date and pay_date serialize through EvmetorDateTimeConverter, while selldate and
        /// payin_date use EvmetorDateTimeYMDConverter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? selldate { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? payin_date { get; set; }

        public decimal? cheque { get; set; }
        public decimal? ccard { get; set; }
        public decimal? fcard { get; set; }
        public decimal? gcert { get; set; }
        public decimal? oncd { get; set; }
        public decimal? opay { get; set; }

        /// <summary>
        /// 当前单据所处状态
        /// </summary>
        public string audit_status { get; set; }
    }
}
