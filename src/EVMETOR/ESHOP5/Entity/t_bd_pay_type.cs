/*
 * Pairs a pay_code key with its display name pay_name.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_pay_type
    {
        [Key]
        public string pay_code { get; set; }
        public string pay_name { get; set; }
    }
}
