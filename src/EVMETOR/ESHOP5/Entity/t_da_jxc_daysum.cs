/*
 * Holds pos, pos_ret, pos_send and so quantities per branch, item and oper_date, the three parts
 * of the key in that order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_da_jxc_daysum
    {
        [Key, Column(Order = 0)]
        public string branch_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        /// <summary>
        /// oper_date is text, so two spellings of the same day would form separate rows.
        /// </summary>
        [Key, Column(Order = 2)]
        public string oper_date { get; set; }
        public decimal? pos_qty { get; set; }
        public decimal? pos_ret_qty { get; set; }
        public decimal? pos_send_qty { get; set; }
        public decimal? so_qty { get; set; }
    }
}
