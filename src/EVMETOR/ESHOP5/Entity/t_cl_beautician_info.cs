/*
 * Describes a beautician by beautician_no with name, branch, status, memo and type_no, a text code
 * like the key of t_cl_beautician_type.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_cl_beautician_info
    {
        [Key]
        public string beautician_no { get; set; }
        public string beautician_name { get; set; }
        public string branch_no { get; set; }
        public string memo { get; set; }
        public string status { get; set; }
        public string type_no { get; set; }
    }
}
