/*
 * Records bt_qty for an item per branch under a barcode_no. Each row has a database-generated
 * flow_id, so the key does not stop rows from repeating a barcode_no and branch_no pair.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_divisionofgoods_detail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string barcode_no { get; set; }
        public string branch_no { get; set; }
        public decimal? bt_qty { get; set; }
        public string item_no { get; set; }
    }
}
