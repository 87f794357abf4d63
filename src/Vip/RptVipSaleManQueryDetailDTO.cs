/*
 * One row of the salesman-change detail report: member card and contact fields, who made the
 * change and when, old and new salesman, and the member's branch name.
 */
using System;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleManQueryDetailDTO : BaseReportDTO
    {

        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string type_name { get; set; }
        public string vip_add { get; set; }
        public string vip_tel { get; set; }

        public string mobile { get; set; }

        public string oper_name { get; set; }

        /// <summary>
        /// oper_date is nullable and is serialized through EvmetorDateTimeConverter instead of
        /// Json.NET's default date handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date{ get; set; }

        public string old_sale_id { get; set; }
        public string old_sale_name { get; set; }
        public string new_sale_id { get; set; }
        public string new_sale_name { get; set; }

        public string branch_name { get; set; }
    }
}
