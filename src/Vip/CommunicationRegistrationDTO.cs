/*
 * Data carriers for communication registration sheets: a header type keyed by its sheet number,
 * and a detail type holding one member contact row whose dates go through custom JSON converters.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class CommunicationRegistrationDTO : CommunicationMasterDTO
    {
        public string sheet_no { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string plan_no { get; set; }

        /// <summary>
        /// Any code that keys on primary_key treats two headers with the same sheet_no as the same
        /// record.
        /// </summary>
        public override string primary_key
        {
            get
            {
                return sheet_no;
            }
        }
    }
    public class CommunicationRegistrationDetailDTO : CommunicationDetailDTO
    {
        public string sheet_no { get; set; }
        public string card_id { get; set; }
        /// <summary>
        /// talk_date is nullable and uses the year-month-day converter, while oper_date below is
        /// non-nullable and uses the general date-time converter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? talk_date { get; set; }
        public string talk_status { get; set; }
        public string talk_type { get; set; }
        public string talk_result { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string vip_sex { get; set; }
        public string vip_typename { get; set; }
        public string mobile { get; set; }
        public string vip_add { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }
        public string branch_name { get; set; }
    }
}
