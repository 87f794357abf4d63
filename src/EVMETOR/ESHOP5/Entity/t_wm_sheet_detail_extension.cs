/*
 * Row keyed by flow_id, which code supplies because the database does not generate it. is_paid is
 * a non-nullable bool, so a new row writes false unless it is set, and a NULL in that column
 * cannot be loaded. plan_id is a nullable int.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_wm_sheet_detail_extension
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public decimal flow_id { get; set; }
        public string area_id { get; set; }
        public string area_name { get; set; }
        public DateTime? delivery_time { get; set; }
        public string delivery_time_name { get; set; }
        public bool is_paid { get; set; }
        public int? plan_id { get; set; }
        public string vip_address { get; set; }
        public string vip_card_id { get; set; }
        public string vip_name { get; set; }
    }
}
