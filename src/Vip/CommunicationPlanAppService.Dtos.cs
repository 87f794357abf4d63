/*
 * Data-transfer shapes for communication plans: a flat list row carrying plan status flags,
 * operator and confirmation stamps, plus additions to the plan master DTO for the plan period,
 * finish and stop details, each date serialized to JSON through a custom converter.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Row shape for plan listings, pairing the raw approve_flag string with a separate approved
    /// boolean and the operator, confirmer, stopper and finish stamps.
    /// </summary>
    public class CommunicationPlanListDTO : BaseEntityDTO
    {
        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public string talk_content { get; set; }
        public string approve_flag { get; set; }
        public bool approved { get; set; }
        public string stop_flag { get; set; }
        public string finished_flag { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }
        public DateTime? finish_date { get; set; }
    }

    public partial class CommunicationPlanDTO
    {
        /// <summary>
        /// Each date on this DTO goes through EvmetorDateTimeConverter, so JSON reads and writes
        /// these values in that converter's format, not Newtonsoft's default.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? begin_date { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? end_date { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? finish_date { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }

        /// <summary>
        /// Display name shown next to the stop_man identifier.
        /// </summary>
        public string stop_manName { get; set; }
    }

    public partial class CommunicationPlanDetailDTO
    {

    }
}
