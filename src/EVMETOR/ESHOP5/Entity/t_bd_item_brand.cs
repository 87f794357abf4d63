/*
 * One row per item_brand, the key; brand_parent and the other columns are plain strings, and
 * item_brand is also a column of t_bd_item_info.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_item_brand
    {
        [Key]
        public string item_brand { get; set; }
        public string area_no { get; set; }
        public string branch_grant { get; set; }
        public string branch_no { get; set; }
        public string brand_code { get; set; }
        public string brand_name { get; set; }
        public string brand_parent { get; set; }
        public string item_brandname { get; set; }
    }
}
