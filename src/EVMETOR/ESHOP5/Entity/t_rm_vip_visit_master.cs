/*
 * Maps one row per visit_subjectno to its visit_subject text.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_visit_master
    {
        [Key]
        public string visit_subjectno { get; set; }
        public string visit_subject { get; set; }
    }
}
