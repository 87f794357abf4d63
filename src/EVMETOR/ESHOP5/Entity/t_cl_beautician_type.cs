/*
 * Maps a type_no key to its type_name and memo.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_cl_beautician_type
    {
        [Key]
        public string type_no { get; set; }
        public string memo { get; set; }
        public string type_name { get; set; }
    }
}
