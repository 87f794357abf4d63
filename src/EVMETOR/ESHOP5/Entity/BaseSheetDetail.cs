using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EVMETOR.ESHOP5.Entity.Interface;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Columns every sheet line row has. flow_id is the key the server assigns on insert.
    /// </summary>
    public class BaseSheetDetail : ISheetDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string sheet_no { get; set; }
    }
}
