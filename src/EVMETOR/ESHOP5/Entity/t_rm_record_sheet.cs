/*
 * Maps one record per record_no with a nullable person count, reception date, reception_no and
 * status.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_record_sheet
    {
        [Key]
        public string record_no { get; set; }
        public int? person_num { get; set; }
        public DateTime? recept_date { get; set; }
        public string reception_no { get; set; }
        public string status { get; set; }
    }
}
