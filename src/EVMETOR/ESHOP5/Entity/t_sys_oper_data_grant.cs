/*
 * Holds one data_grant value per oper_id, data_type and data_no, which form a three-part key in
 * that order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_oper_data_grant
    {
        [Key, Column(Order = 0)]
        public string oper_id { get; set; }
        [Key, Column(Order = 1)]
        public string data_type { get; set; }
        [Key, Column(Order = 2)]
        public string data_no { get; set; }
        public string data_grant { get; set; }
    }
}
