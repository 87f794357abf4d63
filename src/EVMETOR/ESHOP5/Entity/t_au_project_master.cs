/*
 * Entity keyed by sheet_id alone; t_au_project_detail and t_au_project_operlist use a sheet_id
 * column as the second part of their keys.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_au_project_master
    {
        [Key]
        public string sheet_id { get; set; }
        public string amt_type { get; set; }
        public string is_amt { get; set; }
        public string is_audited { get; set; }
        /// <summary>
        /// These counts are nullable, so an empty column reads as null, not zero.
        /// </summary>
        public int? max_cnt { get; set; }
        public int? real_cnt { get; set; }
        public string sheet_name { get; set; }
        public string table_name { get; set; }
        public string trans_type { get; set; }
    }
}
