/*
 * Holds stock per branch, barcode and item, with optional produce and valid dates. Because of the
 * three-part key, one item at a branch can hold a separate stock row for each item_barcode it
 * uses.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_barcode_stock
    {
        [Key, Column(Order = 0)]
        public string branch_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_barcode { get; set; }
        [Key, Column(Order = 2)]
        public string item_no { get; set; }
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// Adding two of these nullable quantities in C# gives null when either side is null.
        /// </summary>
        public decimal? stock_qty { get; set; }
        public DateTime? valid_date { get; set; }
    }
}
