/*
 * Holds message entries with mess_type, mess_title and mess_content. Each is keyed by an int
 * identity that the database assigns on insert.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_ms_comm_used
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public string mess_content { get; set; }
        public string mess_title { get; set; }
        public string mess_type { get; set; }
    }
}
