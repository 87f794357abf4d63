/*
 * Holds one row of a sales-flow report as a flat set of nullable properties, added to whatever
 * BaseReportDTO contributes. Newtonsoft.Json reads and writes it, and only its three date-time
 * properties use a custom converter, so every other field gets the library's default handling.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// No property carries a JsonProperty attribute, so serialized keys match these snake_case
    /// names unless serializer settings rename them.
    /// </summary>
    public class RptSaleFlowDTO : BaseReportDTO
    {
        public string sell_way { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string flow_no { get; set; }
        /// <summary>
        /// EvmetorDateTimeConverter, not the default date handling, decides how this value is
        /// written and parsed. produce_date and valid_date use the same converter, so all three
        /// dates share one format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        /// <summary>
        /// Quantities, prices and amounts are nullable decimals, so a missing value stays null
        /// rather than becoming zero. Nothing here relates sale_amt to sale_qty and sale_price.
        /// </summary>
        public decimal? sale_qty { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? source_price { get; set; }
        public decimal? source_amt { get; set; }
        public decimal? in_price { get; set; }
        public decimal? in_amt { get; set; }
        public string item_barcode { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        public string item_subno { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string vip_no { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string ret_memo { get; set; }
        public decimal? discount { get; set; }
        public string spec_name { get; set; }
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public string memo { get; set; }
        public string voucher_no { get; set; }
        /// <summary>
        /// The six pro_code fields are independent strings with no shared type or validation.
        /// </summary>
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string plan_no { get; set; }
        public string delivery_mode { get; set; }


    }
}
