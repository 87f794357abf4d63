/*
 * Ties an item_no to a scale_code and scale_type within a branch and department, with down_flag,
 * down_date and oper_date; the id key is assigned by the database on insert, and both dates may be
 * null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_scale_transfer_flow
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public string branch_no { get; set; }
        public string department_no { get; set; }
        public DateTime? down_date { get; set; }
        public string down_flag { get; set; }
        public string item_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string scale_code { get; set; }
        public string scale_type { get; set; }
    }
}
