/*
 * Maps one row per server_no. The amount, count and day fields are nullable, so a column with no
 * value reads as null rather than zero.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_storedinfo
    {
        [Key]
        public string server_no { get; set; }
        public string branch_no { get; set; }
        public decimal? consum_amt { get; set; }
        public int? consum_count { get; set; }
        public string server_id { get; set; }
        public string server_name { get; set; }
        public string stop_flag { get; set; }
        public string stored_flag { get; set; }
        public int? valid_days { get; set; }
    }
}
