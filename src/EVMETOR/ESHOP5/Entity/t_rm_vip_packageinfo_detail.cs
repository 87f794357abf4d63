/*
 * Maps lines keyed by a database-generated flow_id, each tying a server_no and server_qty to a
 * package_no.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_packageinfo_detail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public decimal? consum_amt { get; set; }
        public DateTime? default_valid_date { get; set; }
        /// <summary>
        /// original_consum_amt sits beside consum_amt as a separate nullable column, and nothing
        /// here derives one from the other.
        /// </summary>
        public decimal? original_consum_amt { get; set; }
        public string package_no { get; set; }
        public string server_no { get; set; }
        public decimal? server_qty { get; set; }
    }
}
