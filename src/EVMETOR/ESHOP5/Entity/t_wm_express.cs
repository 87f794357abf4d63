/*
 * Row keyed by a long identity Id, so several rows may carry the same sheet_no; express_name,
 * express_no, memo and oper_date are optional.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_wm_express
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public string express_name { get; set; }
        public string express_no { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string sheet_no { get; set; }
    }
}
