/*
 * One row per au_id and sheet_id pair; Column(Order) sets the composite key order, au_id then
 * sheet_id, and Find takes its arguments in that order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_au_project_detail
    {
        [Key, Column(Order = 0)]
        public int au_id { get; set; }
        [Key, Column(Order = 1)]
        public string sheet_id { get; set; }
        public string is_pointed { get; set; }
        public string memo { get; set; }
    }
}
