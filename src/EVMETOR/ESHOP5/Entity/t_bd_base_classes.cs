/*
 * flow_id is an identity the database assigns on insert; branch_no, class_del and class_name are
 * plain string columns the caller sets.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_base_classes
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string branch_no { get; set; }
        public string class_del { get; set; }
        public string class_name { get; set; }
    }
}
