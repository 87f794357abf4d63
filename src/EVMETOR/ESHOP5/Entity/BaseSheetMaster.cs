using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EVMETOR.ESHOP5.Entity.Interface;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Columns every sheet head row has. The sheet number is the key; time_stamp is the row version the server sets.
    /// </summary>
    public class BaseSheetMaster : ISheetMaster
    {
        [Key]
        public string sheet_no { get; set; }
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public byte[] time_stamp { get; set; }
        public string approve_flag { get; set; }
        public string oper_id { get; set; }
        public DateTime? oper_date { get; set; }
        public int? print_num { get; set; }
    }
}
