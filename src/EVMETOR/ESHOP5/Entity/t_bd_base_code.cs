/*
 * One row per type_no and code_id pair, in that key order; type_no is also the single key of
 * t_bd_basecode_type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_base_code
    {
        [Key, Column(Order = 0)]
        public string type_no { get; set; }
        [Key, Column(Order = 1)]
        public string code_id { get; set; }
        public string code_code { get; set; }
        public string code_name { get; set; }
        public string memo { get; set; }
    }
}
