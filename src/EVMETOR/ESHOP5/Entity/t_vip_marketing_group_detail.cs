/*
 * Holds rows per filter_no and group_no with a type, from-to value pairs and a value_list, keyed
 * by a database-generated flow_id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_marketing_group_detail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string filter_no { get; set; }
        public decimal group_no { get; set; }
        public string type { get; set; }
        /// <summary>
        /// The amount and number bounds are strings, so a numeric comparison needs parsing first.
        /// Compared as text, 10 sorts before 9.
        /// </summary>
        public string value_amt_from { get; set; }
        public string value_amt_to { get; set; }
        public string value_list { get; set; }
        public string value_num_from { get; set; }
        public string value_num_to { get; set; }
        public string value_text_from { get; set; }
        public string value_text_to { get; set; }
    }
}
