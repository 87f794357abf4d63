/*
 * Holds one send_amt per pair of plan_no and save_amt. A plan with save_amt 100 and 200 has two
 * rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vipsave_sendamt
    {
        [Key, Column(Order = 0)]
        public string plan_no { get; set; }
        [Key, Column(Order = 1)]
        public decimal save_amt { get; set; }
        public decimal send_amt { get; set; }
    }
}
