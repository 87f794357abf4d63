using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_tdm_master
    {
        [Key]
        public string set_no { get; set; }
    }
}
