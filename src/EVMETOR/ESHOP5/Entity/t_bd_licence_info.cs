/*
 * One row per sheet_no, item_no and item_barcode together, in that key order; the class maps only
 * these key columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_licence_info
    {
        [Key, Column(Order = 0)]
        public string sheet_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        [Key, Column(Order = 2)]
        public string item_barcode { get; set; }
    }
}
