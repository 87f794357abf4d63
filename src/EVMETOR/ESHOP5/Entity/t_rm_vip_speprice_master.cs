/*
 * Maps one sheet per sheet_no with validity, confirmation and stop details, a vip_type and three
 * limit quantities.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_speprice_master
    {
        [Key]
        public string sheet_no { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        /// <summary>
        /// day_limit_qty, total_limit_qty and vip_limit_qty are separate nullable decimals. A null
        /// limit is distinct from 0 and callers must handle it.
        /// </summary>
        public decimal? day_limit_qty { get; set; }
        public DateTime? end_date { get; set; }
        public string mode_type { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public string sheet_memo { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }
        public decimal? total_limit_qty { get; set; }
        public decimal? vip_limit_qty { get; set; }
        public string vip_type { get; set; }
    }
}
