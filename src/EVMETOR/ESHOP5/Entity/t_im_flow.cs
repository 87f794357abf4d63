/*
 * Logs entries keyed by a database-generated flow_id, each for an item at a branch. A row records
 * pre_qnty and real_qty, cost_price, price and sale_price, sheet_amt, sale_way, oper_id and
 * oper_date. It also stores the trans_no, voucher_no and db_no the entry belongs to, with
 * batch_flag and com_flag as free strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_flow
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string batch_flag { get; set; }
        public string branch_no { get; set; }
        public string com_flag { get; set; }
        public decimal? cost_price { get; set; }
        public string db_no { get; set; }
        public string item_no { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        /// <summary>
        /// The column is spelt pre_qnty, unlike the _qty suffix used elsewhere, and queries must
        /// use that spelling.
        /// </summary>
        public decimal? pre_qnty { get; set; }
        public decimal? price { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? sale_price { get; set; }
        public string sale_way { get; set; }
        public decimal? sheet_amt { get; set; }
        public string trans_no { get; set; }
        public string voucher_no { get; set; }
    }
}
