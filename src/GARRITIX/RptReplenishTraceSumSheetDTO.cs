/*
 * Holds one row that pairs a sheet's header data (branches, dates, sheet_no, sheet_amt) with one
 * item's descriptors, quantities and stock, layered on the BaseReportDTO fields as settable
 * properties.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Requisitions in force totalled by sheet and item, with the branch's stock.
    /// </summary>
    public class RptReplenishTraceSumSheetDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string d_branch_no { get; set; }

        public string d_branch_name { get; set; }

        /// <summary>
        /// Both dates are nullable and serialized through EvmetorDateTimeConverter by
        /// Newtonsoft.Json, so their JSON form follows that converter rather than the library
        /// default.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        public string sheet_no { get; set; }

        /// <summary>
        /// sheet_amt sits with the sheet columns and real_amt with the item quantities; they are
        /// separate fields.
        /// </summary>
        public decimal? sheet_amt { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        public string unit_no { get; set; }

        public string item_size { get; set; }

        public string item_subno { get; set; }

        public string item_clsname { get; set; }

        public string item_clsno { get; set; }

        /// <summary>
        /// Nullable quantities let a row carry null where no figure exists, instead of zero.
        /// </summary>
        public decimal? real_qty { get; set; }

        public decimal? real_amt { get; set; }

        public decimal? stock_qty { get; set; }

        public decimal? stock_large_qty { get; set; }

        public decimal? large_qty { get; set; }

        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }

        public string main_supcust { get; set; }

        public string sup_name { get; set; }
    }
}
