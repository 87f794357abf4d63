/*
 * Holds one row per barcode_no, the primary key, naming an item_no with a status string and
 * oper_date.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_divisionofgoods_master
    {
        [Key]
        public string barcode_no { get; set; }
        public string item_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string status { get; set; }
    }
}
