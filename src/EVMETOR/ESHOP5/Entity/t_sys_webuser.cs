/*
 * Maps one row per web_id with web_name, web_status, user_ip, a valid_date, and paired login_* and
 * *_flag text columns.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_webuser
    {
        [Key]
        public string web_id { get; set; }
        public string branch_flag { get; set; }
        public string index_flag { get; set; }
        public string login_branch { get; set; }
        /// <summary>
        /// login_itme is nullable and keeps this spelling as the mapped property name, so queries
        /// must use it as written.
        /// </summary>
        public DateTime? login_itme { get; set; }
        public string login_report { get; set; }
        public string login_sheet { get; set; }
        public string login_supcust { get; set; }
        public string login_wholesale { get; set; }
        public string report_flag { get; set; }
        public string sheet_branch { get; set; }
        public string sheet_flag { get; set; }
        public string supcust_flag { get; set; }
        public string user_ip { get; set; }
        /// <summary>
        /// valid_date is nullable, so code that reads it must handle a missing value.
        /// </summary>
        public DateTime? valid_date { get; set; }
        public string web_name { get; set; }
        public string web_pwd { get; set; }
        public string web_status { get; set; }
        public string wholesale_flag { get; set; }
    }
}
