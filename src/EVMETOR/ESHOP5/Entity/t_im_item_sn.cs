/*
 * Maps each item_sn, the key, to one item_no. One item_no may appear in many rows.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_item_sn
    {
        [Key]
        public string item_sn { get; set; }
        public string item_no { get; set; }
    }
}
