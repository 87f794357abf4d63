/*
 * Links record_no to guide_no under a two-part key. other_fee is a non-nullable decimal that
 * defaults to 0.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_record_sheet_guide
    {
        [Key, Column(Order = 0)]
        public string record_no { get; set; }
        [Key, Column(Order = 1)]
        public string guide_no { get; set; }
        public decimal other_fee { get; set; }
    }
}
