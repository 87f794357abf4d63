/*
 * Maps staff rows keyed by id. is_use is a non-nullable bool that defaults to false.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_delivery_staff
    {
        [Key]
        public string id { get; set; }
        public string branch_no { get; set; }
        public bool is_use { get; set; }
        public string name { get; set; }
    }
}
