/*
 * Row keyed only by the identity flow_id, so two rows may share deduct_no and sale_id. The other
 * columns are the string flags deduct_way, flag, ladder_flag and saleplan_flag, plus saleplan_id,
 * a nullable min_sale, memo, and oper_id with oper_date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_saleman_deduct_set
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string deduct_no { get; set; }
        public string deduct_way { get; set; }
        public string flag { get; set; }
        public string ladder_flag { get; set; }
        public string memo { get; set; }
        public decimal? min_sale { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string sale_id { get; set; }
        public string saleplan_flag { get; set; }
        public string saleplan_id { get; set; }
    }
}
