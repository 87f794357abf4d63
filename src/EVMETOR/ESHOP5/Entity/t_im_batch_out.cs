/*
 * Records an outgoing entry against a batch, one row per flow_id, which the database assigns as an
 * identity on insert. The row ties batch_no and item_no to in_branch_no, in_trans_no, trans_no and
 * voucher_no, with out and al/dx quantities and an out amount.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_batch_out
    {
        /// <summary>
        /// A flow_id set before insert is not sent. Entity Framework reads the database value back
        /// after SaveChanges.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public decimal? al_qty { get; set; }
        public string batch_no { get; set; }
        public decimal? dx_qty { get; set; }
        public string in_branch_no { get; set; }
        public string in_trans_no { get; set; }
        public string item_no { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? out_amt { get; set; }
        public decimal? out_qty { get; set; }
        public string paid_flag { get; set; }
        public string sale_way { get; set; }
        public string supcust_no { get; set; }
        public string trans_no { get; set; }
        public string voucher_no { get; set; }
    }
}
