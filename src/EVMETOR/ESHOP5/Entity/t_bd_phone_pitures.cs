/*
 * Records a picture entry with its name, path, position, operator, operation time and sort order,
 * under an Id the database generates on insert.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_phone_pitures
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string name { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string pitures_path { get; set; }
        public string position { get; set; }
        /// <summary>
        /// sort is not nullable, so an unset sort is stored as 0.
        /// </summary>
        public int sort { get; set; }
    }
}
