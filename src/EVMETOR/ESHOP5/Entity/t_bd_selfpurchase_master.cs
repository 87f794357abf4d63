/*
 * Holds the header for an sp_no: branch, supcust_no, memo, approve_flag, and the operator and
 * confirmer with their dates.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_selfpurchase_master
    {
        [Key]
        public string sp_no { get; set; }
        public string approve_flag { get; set; }
        public string branch_no { get; set; }
        /// <summary>
        /// confirm_date and confirm_id can stay null while oper_date and oper_id are set.
        /// </summary>
        public DateTime? confirm_date { get; set; }
        public string confirm_id { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string sp_memo { get; set; }
        public string supcust_no { get; set; }
    }
}
