/*
 * Maps a grade_no key to its grade_name and a memo.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_technician_grade
    {
        [Key]
        public string grade_no { get; set; }
        public string grade_name { get; set; }
        public string memo { get; set; }
    }
}
