/*
 * Maps temporary customer records keyed by temp_cust_no. Each holds a branch, contact details and
 * two free string columns, cust_other1 and cust_other2.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_gzcustomer_temp
    {
        [Key]
        public string temp_cust_no { get; set; }
        public string branch_no { get; set; }
        public string cust_addr { get; set; }
        public string cust_man { get; set; }
        public string cust_name { get; set; }
        public string cust_other1 { get; set; }
        public string cust_other2 { get; set; }
        public string cust_tel { get; set; }
    }
}
