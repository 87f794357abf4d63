/*
 * Three plain data shapes, with no logic, serialized through Newtonsoft.Json: a per-item summary
 * row, a per-branch detail row, and a smaller per-branch row.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class DivisionOfGoodsOrderDTO
    { 
        public string barcode_no { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        /// <summary>
        /// Nullable, so a JSON null or an absent property leaves null rather than zero, and readers
        /// must handle null.
        /// </summary>
        public decimal? stock_qty { get; set; }
        public string status { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// Newtonsoft.Json uses EvmetorDateTimeConverter for this property instead of its default
        /// date handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
      }
    public class DivisionOfGoodsDetailOrderDTO
    {
        public string barcode_no { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Each detail row holds a d_branch pair and a branch pair as separate fields, and nothing
        /// here links or checks them.
        /// </summary>
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public decimal? stock_qty { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? dy_stock_qty { get; set; }
        public decimal? dy_qty { get; set; }
        public decimal? bt_qty { get; set; }

    }
    /// <summary>
    /// Same names and types as the matching DivisionOfGoodsDetailOrderDTO members, so values copy
    /// member for member.
    /// </summary>
    public class dyNamicDetailsDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public decimal? bt_qty { get; set; }
    }
}
