/*
 * Maps one row of t_vip_marketing_group_items, keyed by the string filter_no, which code must set
 * before adding because the database does not generate it.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_marketing_group_items
    {
        [Key]
        public string filter_no { get; set; }
        public string brief_desc { get; set; }
        public string category { get; set; }
        public string english_name { get; set; }
        public string filter_name { get; set; }
        public string memo { get; set; }
        public string sequence { get; set; }
    }
}
