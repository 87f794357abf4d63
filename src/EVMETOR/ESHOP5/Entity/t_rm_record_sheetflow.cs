/*
 * Maps rows under a three-part key of record_no, code_type and code_no, so one record may list
 * many codes of each type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_record_sheetflow
    {
        [Key, Column(Order = 0)]
        public string record_no { get; set; }
        [Key, Column(Order = 1)]
        public string code_type { get; set; }
        [Key, Column(Order = 2)]
        public string code_no { get; set; }
        public string com_flag { get; set; }
    }
}
