/*
 * Describes a technician by technician_no with branch, grade, job, sex, mobile, picture, memo and
 * an optional deduct_amt.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_technician_info
    {
        [Key]
        public string technician_no { get; set; }
        public string branch_no { get; set; }
        public decimal? deduct_amt { get; set; }
        /// <summary>
        /// grade is text, like the grade_no key of t_bd_technician_grade.
        /// </summary>
        public string grade { get; set; }
        public string job { get; set; }
        public string memo { get; set; }
        public string mobile { get; set; }
        public string sex { get; set; }
        public string technician_name { get; set; }
        public string technician_pic { get; set; }
    }
}
