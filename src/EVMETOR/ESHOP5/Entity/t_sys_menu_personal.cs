/*
 * Orders menu_id entries for each oper_id by sort.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_menu_personal
    {
        /// <summary>
        /// Because id alone is the key, nothing here stops the same oper_id and menu_id pair from
        /// repeating.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public string menu_id { get; set; }
        public string oper_id { get; set; }
        public int sort { get; set; }
    }
}
