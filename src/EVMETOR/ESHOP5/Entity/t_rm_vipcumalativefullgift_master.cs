/*
 * Maps one row per sheet_no holding a date window, buy and gift quantities, and operator fields.
 * Every date and quantity is nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vipcumalativefullgift_master
    {
        [Key]
        public string sheet_no { get; set; }
        public string approve_flag { get; set; }
        /// <summary>
        /// Either end of the window may be null.
        /// </summary>
        public DateTime? begin_date { get; set; }
        public decimal? buy_qty { get; set; }
        public DateTime? end_date { get; set; }
        public decimal? gift_qty { get; set; }
        public string oper_branch { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public string p_approve_flag { get; set; }
        public string sheet_memo { get; set; }
    }
}
