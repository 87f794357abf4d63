/*
 * Records log rows holding oper_id, branch_no, computer_name, table_name, modify_type and
 * modify_values under a database-generated flow_id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_operator_log
    {
        /// <summary>
        /// flow_id is a decimal that the database assigns on insert, so leave it unset when adding
        /// a row.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string branch_no { get; set; }
        public string computer_name { get; set; }
        public string description { get; set; }
        public string memo { get; set; }
        public string modify_type { get; set; }
        public string modify_values { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string table_name { get; set; }
        public string trans_no { get; set; }
    }
}
