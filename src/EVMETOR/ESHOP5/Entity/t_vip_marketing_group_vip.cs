/*
 * Row keyed by group_no, which the database does not generate, so code sets it before adding;
 * task_date and vip_count may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_marketing_group_vip
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public decimal group_no { get; set; }
        public DateTime? task_date { get; set; }
        public int? vip_count { get; set; }
    }
}
