/*
 * One row per item_no and item_barcode pair, in that key order, so one item can have several
 * item_barcode values, but each pair only once. The other barcode columns are plain strings
 * outside the key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_item_barcode
    {
        [Key, Column(Order = 0)]
        public string item_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_barcode { get; set; }
        public string bar_code { get; set; }
        public string barcode { get; set; }
        public string item_subno { get; set; }
        public string mid_bar { get; set; }
        public string midbarcode { get; set; }
        public string smallbarcode { get; set; }
        public string sml_bar { get; set; }
    }
}
