/*
 * One row per au_id, sheet_id and oper_id together; Column(Order) fixes that key order, which a
 * composite key needs and which Find's arguments follow.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_au_project_operlist
    {
        [Key, Column(Order = 0)]
        public int au_id { get; set; }
        [Key, Column(Order = 1)]
        public string sheet_id { get; set; }
        [Key, Column(Order = 2)]
        public string oper_id { get; set; }
        public decimal? check_amt { get; set; }
    }
}
