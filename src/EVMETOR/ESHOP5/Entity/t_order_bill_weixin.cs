/*
 * Records sheet_no values under a database-generated flow_id. Nothing in the key prevents the same
 * sheet_no from being stored more than once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_order_bill_weixin
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string sheet_no { get; set; }
    }
}
