using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_balance_info
    {
        [Key]
        public string item_no { get; set; }
    }
}
