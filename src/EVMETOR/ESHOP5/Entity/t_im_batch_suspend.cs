/*
 * Holds one row per database-generated flow_id, with an out quantity and amount for an item at a
 * branch, plus trans_no, voucher_no and a free-text memo. The key carries no business value, so
 * rows are found through branch_no, item_no, trans_no or voucher_no.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_batch_suspend
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string branch_no { get; set; }
        public string item_no { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? out_amt { get; set; }
        public decimal? out_qty { get; set; }
        public string trans_no { get; set; }
        public string voucher_no { get; set; }
    }
}
