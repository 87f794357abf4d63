using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_info_spec_mombaby
    {
        [Key]
        public string card_id { get; set; }
    }
}
