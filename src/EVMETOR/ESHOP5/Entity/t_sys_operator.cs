/*
 * Maps one row per oper_id holding name, branch_no, area_no, mobile, openid and oper_status, plus
 * a set of flag columns.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_operator
    {
        [Key]
        public string oper_id { get; set; }
        public string area_no { get; set; }
        /// <summary>
        /// Every field here is a string, flags included. A flag check therefore compares text, and
        /// an unset flag is null, not false.
        /// </summary>
        public string audit_flag { get; set; }
        public string branch_no { get; set; }
        public string buyer_flag { get; set; }
        public string cashier_flag { get; set; }
        public string Decision_Flag { get; set; }
        public string get_licesence_flag { get; set; }
        public string home_data_flag { get; set; }
        public string mobile { get; set; }
        public string openid { get; set; }
        public string oper_name { get; set; }
        public string oper_pw { get; set; }
        public string oper_status { get; set; }
        public string other_stock_flag { get; set; }
        public string price_grant { get; set; }
        public string salesman_flag { get; set; }
        public string stock_flag { get; set; }
        public string sup_grant_flag { get; set; }
        public string technician_flag { get; set; }
        public string technician_no { get; set; }
    }
}
