/*
 * Maps a supcust_clsno key to its name, supcust_flag and supcust_cls_parent, another class code in
 * the same text form.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_supcust_cls
    {
        [Key]
        public string supcust_clsno { get; set; }
        public string supcust_cls_parent { get; set; }
        public string supcust_clsname { get; set; }
        public string supcust_flag { get; set; }
    }
}
