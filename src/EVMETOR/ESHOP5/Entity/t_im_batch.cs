/*
 * Describes a batch row keyed by batch_no, branch_no and item_no, so the same batch_no can recur
 * for other branches or items. It carries quantity and amount pairs (out, sale, ro, oo) plus in,
 * al, dx and settle quantities, all nullable. In C#, decimal? arithmetic turns a whole sum null
 * when any term is null, so totals over these columns need null handling.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_batch
    {
        [Key, Column(Order = 0)]
        public string batch_no { get; set; }
        [Key, Column(Order = 1)]
        public string branch_no { get; set; }
        [Key, Column(Order = 2)]
        public string item_no { get; set; }
        public decimal? al_qty { get; set; }
        public decimal? dx_qty { get; set; }
        /// <summary>
        /// flow_id is neither part of the key nor generated by the database here, so a row created
        /// in code carries 0 unless it is set.
        /// </summary>
        public decimal flow_id { get; set; }
        public decimal? in_qty { get; set; }
        public decimal? oo_amt { get; set; }
        public decimal? oo_qty { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? out_amt { get; set; }
        public decimal? out_qty { get; set; }
        public string paid_flag { get; set; }
        public decimal? ro_amt { get; set; }
        public decimal? ro_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? sale_qty { get; set; }
        public string sale_way { get; set; }
        public decimal? settle_qty { get; set; }
        public string supcust_no { get; set; }
        public string trans_no { get; set; }
    }
}
